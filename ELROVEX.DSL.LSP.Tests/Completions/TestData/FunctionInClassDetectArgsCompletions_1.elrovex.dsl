# meta: {"CompletionsAtIndex": ["req", "resp"]}
namespace app:
    class Handler:
        def check(req, resp):
            Detect($$)
        def clean(other):
            return other
