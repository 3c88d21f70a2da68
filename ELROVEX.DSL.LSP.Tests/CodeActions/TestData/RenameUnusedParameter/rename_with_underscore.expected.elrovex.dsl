# meta: {"ActionTitle": "Rename to '_'"}
namespace a:
    def f(int _, y):
        return y
