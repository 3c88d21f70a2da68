# meta: {}
namespace{|error_SyntaxGeneral:|}:{|error_SyntaxNamespaceNameExpected:|}
    def f():
        pass
