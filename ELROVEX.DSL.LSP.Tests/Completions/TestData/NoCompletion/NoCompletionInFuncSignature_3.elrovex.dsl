# meta: {"CompletionsAtIndex": []}
namespace app:
    def Str check($$Str req, int n, resp):
        return req
