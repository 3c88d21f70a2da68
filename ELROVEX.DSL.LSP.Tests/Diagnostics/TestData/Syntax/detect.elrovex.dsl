# meta: {}
namespace a:
    def f(x):
        Detect({|error_SyntaxDetectExpressionExpected:)|}
        Detect(x,{|error_SyntaxDetectVulnerTypeExpected: |}, Url)
        Detect(x, XSS){|error_SyntaxDetectPvoGrammarExpected:|}
        Detect(x, XSS, Url{|error_SyntaxCloseParenExpected:{|error_SyntaxGeneral:|}|}
        Detect{|error_SyntaxOpenParenExpected:{|error_SyntaxGeneral:|} |}x, XSS, Url)
