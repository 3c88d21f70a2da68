# meta: {}
namespace a{|error_SyntaxSemicolonExpected:{|error_SyntaxGeneral:|}|}
    def f():
        pass
