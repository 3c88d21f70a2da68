# meta: {"CompletionsAtIndex": ["SQL_Injection"]}
namespace app:
    class Handler:
        def check(req):
            Detect(req, sq$$)
