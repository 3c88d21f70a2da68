# meta: {}
namespace a:
    def f():
        return {|error_UnknownIdentifier:y|}
    def g(x):
        return x
        {|error_MultipleReturnStatements:return x|}
