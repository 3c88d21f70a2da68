# meta: {"CompletionsAtIndex": ["HtmlText"]}
namespace app:
    class Handler:
        def check(req):
            Detect(req, XSS, Ht$$)
