# meta: {}
namespace a:
    def f(x):
        return x.fil$$ter(FileName)
