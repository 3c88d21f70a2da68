# meta: {"CompletionsAtIndex": ["Taint", "page", "page.filter(...)", "user", "user.filter(...)"]}
namespace t:
    def f(page, user):
        Detect(page, XSS, Url)
        return $$
    def g(other):
        return other
