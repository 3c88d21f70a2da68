# meta: {}
namespace a:
    def f(x):
        return x.filter(Url{|error_SyntaxCloseParenExpected:{|error_SyntaxGeneral:|}|}
    def g(x):
        return x.filter({|error_SyntaxGeneral:|}){|error_SyntaxFilterPvoGrammarExpected:|}
    def h(x):
        return x.{|error_SyntaxGeneral:|}({|error_SyntaxFilterExpected:U|}rl)
