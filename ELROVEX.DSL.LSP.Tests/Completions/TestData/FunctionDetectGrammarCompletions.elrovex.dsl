# meta: {"CompletionsAtIndex": ["SqlQuery", "HtmlText", "FileName", "ShellCommand", "Url"]}
namespace app:
    def check(src):
        Detect(src, XSS, $$)
