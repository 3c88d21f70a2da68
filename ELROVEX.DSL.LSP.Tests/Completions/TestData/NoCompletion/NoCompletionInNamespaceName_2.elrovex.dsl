# meta: {"CompletionsAtIndex": []}
namespace app$$:
    class Handler:
        pass
