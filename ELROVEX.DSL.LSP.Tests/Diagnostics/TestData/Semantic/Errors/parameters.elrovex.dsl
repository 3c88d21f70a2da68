# meta: {}
namespace a:
    def f(x, int {|error_DuplicateFunctionParameterName:x|}):
        return x
    def g(_, _):
        pass
    class C(B, {|error_DuplicateBaseClassName:B|}):
        pass
