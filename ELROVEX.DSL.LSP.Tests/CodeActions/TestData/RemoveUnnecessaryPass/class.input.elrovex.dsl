# meta: {}
namespace a:
    class C:
        $$pass
        def f(x):
            return x
