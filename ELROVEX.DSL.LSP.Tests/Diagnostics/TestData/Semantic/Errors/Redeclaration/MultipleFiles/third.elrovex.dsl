# meta: {}
namespace a:
    class {|error_ClassRedeclaration:C|}:
        pass
namespace b:
    def f(x):
        return x
