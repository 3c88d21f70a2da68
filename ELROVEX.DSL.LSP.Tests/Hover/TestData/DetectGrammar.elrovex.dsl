# meta: {}
namespace a:
    def f(x):
        Detect(x, XSS, Html$$Text)
