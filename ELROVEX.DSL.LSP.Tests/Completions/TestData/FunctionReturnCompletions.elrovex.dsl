# meta: {"CompletionsAtIndex": ["Taint", "src", "src.filter(...)", "key", "key.filter(...)"]}
namespace app:
    def check(src, key):
        Detect(key, XSS, HtmlText)
        return $$
