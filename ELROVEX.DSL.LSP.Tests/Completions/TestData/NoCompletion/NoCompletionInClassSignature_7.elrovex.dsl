# meta: {"CompletionsAtIndex": []}
namespace app:
    class Handler$$:
        def check(req):
            return req
