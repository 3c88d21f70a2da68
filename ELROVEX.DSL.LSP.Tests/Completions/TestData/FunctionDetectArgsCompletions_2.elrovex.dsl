# meta: {"CompletionsAtIndex": ["SQL_Injection", "XSS", "Path_Traversal", "Command_Injection", "Open_Redirect"]}
namespace app:
    def check(src):
        Detect(src, $$)
