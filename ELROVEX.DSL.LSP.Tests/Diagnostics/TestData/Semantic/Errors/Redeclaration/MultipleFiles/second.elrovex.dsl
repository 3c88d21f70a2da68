# meta: {}
namespace a:
    def {|error_FunctionRedeclaration:f|}(y):
        return y
