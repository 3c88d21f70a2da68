# meta: {}
namespace a:
    def f{|error_SyntaxFuncParamsExpected::|}
        pass
    def int g(x){|error_SyntaxSemicolonExpected:{|error_SyntaxGeneral:|}|}
        return x
    def{|error_SyntaxFuncNameExpected:{|error_SyntaxGeneral:|} |}(x):
        Detect(x, XSS, Url)
    def h(y{|error_SyntaxCloseParenExpected:{|error_SyntaxGeneral:|}:|}
        Detect(y, XSS, Url)
