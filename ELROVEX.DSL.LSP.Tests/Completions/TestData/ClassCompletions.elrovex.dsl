# meta: {"CompletionsAtIndex": ["add function...", "add function with return type...", "pass", "def"]}
namespace app:
    class Handler:
        de$$
        def check(req):
            return req
