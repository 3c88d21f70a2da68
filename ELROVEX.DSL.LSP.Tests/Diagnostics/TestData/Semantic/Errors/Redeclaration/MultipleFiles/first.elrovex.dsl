# meta: {}
namespace a:
    def {|error_FunctionRedeclaration:f|}(x):
        return x
    class {|error_ClassRedeclaration:C|}:
        pass
