# meta: {}
namespace a:
    def str f(x, y):
        {|error_MultipleReturnWithTypedFunction:return x, y|}
    def f2(x, y):
        return x, y
    def str g(int x):
        return {|warning_ReturnTypeMismatch:x|}
    def a.Str h(str x):
        return x
    def str k():
        return Taint
