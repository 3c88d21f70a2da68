# meta: {}
namespace a:
    {|warning_UnnecessaryPass:pass|}
    def f(x):
        {|warning_UnnecessaryPass:pass|}
        return x
    class C:
        {|warning_UnnecessaryPass:pass|}
        def g():
            pass
    def h():
        pass
        pass
