# meta: {}
namespace a:
    class C:
        def f(x):
            return x
