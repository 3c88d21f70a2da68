# meta: {"CompletionsAtIndex": []}
namespace app:
    class Handler($$Base, web.Base2):
        def check(req):
            return req
