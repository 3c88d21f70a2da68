# meta: {"CompletionsAtIndex": []}
namespace app:
    class Han$$dler(Base, web.Base2):
        def check(req):
            return req
