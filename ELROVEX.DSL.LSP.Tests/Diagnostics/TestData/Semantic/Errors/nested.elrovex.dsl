# meta: {}
namespace a:
    class C:
        {|error_NestedClassDeclaration:class D:
            pass
|}    def f():
        {|error_NestedFunctionDeclaration:def g():
            pass
|}