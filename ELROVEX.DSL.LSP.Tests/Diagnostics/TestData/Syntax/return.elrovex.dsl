# meta: {}
namespace a:
    def f(x):
        Detect(x, XSS, Url){|error_SyntaxNewlineExpected: |}return x
    def g(x):
        return x{|error_SyntaxGeneral:,|}
