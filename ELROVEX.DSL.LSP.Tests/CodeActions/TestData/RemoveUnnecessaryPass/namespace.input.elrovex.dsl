# meta: {}
namespace a:
    $$pass
    def f(x):
        return x
