# meta: {}
namespace a:
    class C:
$$
