# meta: {}
namespace a:
    def f(a, int {|warning_UnusedParameter:b|}, _c):
        return a
