# meta: {"CompletionsAtIndex": []}
namespace app:
    def check($$):
        return Taint
