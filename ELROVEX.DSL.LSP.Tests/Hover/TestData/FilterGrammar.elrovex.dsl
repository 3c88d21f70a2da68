# meta: {}
namespace a:
    def f(x):
        return x.filter(File$$Name)
