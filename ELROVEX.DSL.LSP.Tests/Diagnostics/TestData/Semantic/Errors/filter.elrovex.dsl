# meta: {}
namespace a:
    def f():
        return {|error_UnresolvedReferenceInFilter:y|}.filter(Url)
    def g(x):
        return x.filter({|error_UnknownFilterArgument:Foo|})
    def h(x):
        return x.filter(XSS)
