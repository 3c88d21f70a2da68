# meta: {}
namespace a:
    class C{|error_SyntaxSemicolonExpected:{|error_SyntaxGeneral:|}|}
        pass
    class D(B){|error_SyntaxSemicolonExpected:{|error_SyntaxGeneral:|}|}
        pass
    class{|error_SyntaxClassNameExpected:{|error_SyntaxGeneral:|} |}:
        pass
    class E(B{|error_SyntaxCloseParenExpected:{|error_SyntaxGeneral:|}:|}
        pass
    class F(a{|error_SyntaxGeneral:.|}.b):
        pass
