# meta: {}
namespace a:
    def f(x):
        Det$$ect(x, XSS, HtmlText)
