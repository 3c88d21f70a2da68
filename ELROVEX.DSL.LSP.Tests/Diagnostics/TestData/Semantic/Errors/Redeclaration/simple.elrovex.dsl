# meta: {}
namespace a:
    def {|error_FunctionRedeclaration:f|}(x):
        return x
    def {|error_FunctionRedeclaration:f|}(y):
        return y
    class {|error_ClassRedeclaration:C|}:
        pass
    class {|error_ClassRedeclaration:C|}:
        pass
