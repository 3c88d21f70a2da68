# meta: {"CompletionsAtIndex": []}
namespace app:
    def S$$tr check(Str req, int n, resp):
        return req
