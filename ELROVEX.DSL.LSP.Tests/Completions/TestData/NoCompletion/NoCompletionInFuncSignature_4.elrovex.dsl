# meta: {"CompletionsAtIndex": []}
namespace app:
    def Str check(Str r$$eq, int n, resp):
        return req
