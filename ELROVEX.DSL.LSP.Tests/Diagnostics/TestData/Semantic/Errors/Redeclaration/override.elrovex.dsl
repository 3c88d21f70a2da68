# meta: {}
namespace a:
    def {|error_FunctionRedeclaration:f|}(int x):
        return x
    def f(str x):
        return x
    def {|error_FunctionRedeclaration:f|}(int y):
        return y
    class C:
        def f(int x):
            return x
