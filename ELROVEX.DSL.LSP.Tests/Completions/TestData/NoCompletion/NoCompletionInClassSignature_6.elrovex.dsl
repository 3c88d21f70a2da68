# meta: {"CompletionsAtIndex": []}
namespace app:
    class Handler(Base)$$:
        def check(req):
            return req
