# meta: {}
namespace a:
    def f(x):
        Detect(x, X$$SS, HtmlText)
