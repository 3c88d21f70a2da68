# meta: {}
namespace a:
    def f():
$$
