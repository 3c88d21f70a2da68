# meta: {"CompletionsAtIndex": ["Taint", "a", "a.filter(...)", "x", "x.filter(...)", "s", "s.filter(...)"]}
namespace app:
    def Str check(Str a, int n, x, web.Str s):
        Detect(n, XSS, HtmlText)
        return $$
