# meta: {}
namespace a:
    def f(_x):
        pass
