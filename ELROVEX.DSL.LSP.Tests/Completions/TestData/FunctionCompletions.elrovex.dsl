# meta: {"CompletionsAtIndex": ["pass", "Detect", "return", "add Detect(...)..."]}
namespace app:
    def check(src, key):
        Detect(src, XSS, HtmlText)
        re$$
        Detect(key, SQL_Injection, SqlQuery)
