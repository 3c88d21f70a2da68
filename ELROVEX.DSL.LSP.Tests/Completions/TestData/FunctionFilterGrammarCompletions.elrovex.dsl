# meta: {"CompletionsAtIndex": ["SqlQuery", "HtmlText", "FileName", "ShellCommand", "Url", "SQL_Injection", "XSS", "Path_Traversal", "Command_Injection", "Open_Redirect"]}
namespace app:
    def check(src):
        return src.filter($$)
