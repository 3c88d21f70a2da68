# meta: {}
namespace{|error_SyntaxNamespaceNameExpected:{|error_SyntaxGeneral:|}:|}
    def f():
        pass
