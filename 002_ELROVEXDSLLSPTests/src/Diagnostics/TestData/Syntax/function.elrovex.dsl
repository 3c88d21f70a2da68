# meta: {}
namespace a:
    def f:{|error_SyntaxFuncParamsExpected:|}
        pass
    def int g(x){|error_SyntaxSemicolonExpected:{|error_SyntaxGeneral:|}|}
        return x
    def{|error_SyntaxGeneral:|} {|error_SyntaxFuncNameExpected:(|}x):
        Detect(x, XSS, Url)
    def h(y{|error_SyntaxGeneral:|}:{|error_SyntaxCloseParenExpected:|}
        Detect(y, XSS, Url)
