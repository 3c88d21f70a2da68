# meta: {"CompletionsAtIndex": ["HtmlText", "Path_Traversal"]}
namespace app:
    def check(src):
        return src.filter(Ht$$)
