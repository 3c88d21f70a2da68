# meta: {"CompletionsAtIndex": []}
namespace app:
    def Str che$$ck(Str req, int n, resp):
        return req
