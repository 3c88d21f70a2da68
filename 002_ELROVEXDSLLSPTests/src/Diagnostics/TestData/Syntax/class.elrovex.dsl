# meta: {}
namespace a:
    class C{|error_SyntaxSemicolonExpected:{|error_SyntaxGeneral:|}|}
        pass
    class D(B){|error_SyntaxSemicolonExpected:{|error_SyntaxGeneral:|}|}
        pass
    class{|error_SyntaxGeneral:|} {|error_SyntaxClassNameExpected::|}
        pass
    class E(B{|error_SyntaxGeneral:|}:{|error_SyntaxCloseParenExpected:|}
        pass
