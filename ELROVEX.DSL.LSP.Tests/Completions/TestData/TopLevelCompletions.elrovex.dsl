# meta: {"CompletionsAtIndex": ["add namespace...", "namespace"]}
namespace app:
    def check(src):
        return src
na$$
