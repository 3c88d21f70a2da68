# meta: {}
namespace a:
    def f(x):
        $$pass
        return x
