# meta: {}
namespace a:
    def f(x):
        return x.filter(Url{|error_SyntaxCloseParenExpected:{|error_SyntaxGeneral:|}|}
    def g(x):
        return x.filter({|error_SyntaxFilterPvoGrammarExpected:{|error_SyntaxGeneral:|})|}
    def h(x):
        return x.{|error_SyntaxFilterExpected:{|error_SyntaxGeneral:|}(|}Url)
