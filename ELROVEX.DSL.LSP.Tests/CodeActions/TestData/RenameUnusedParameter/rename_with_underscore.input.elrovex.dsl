# meta: {"ActionTitle": "Rename to '_'"}
namespace a:
    def f(int $$x, y):
        return y
