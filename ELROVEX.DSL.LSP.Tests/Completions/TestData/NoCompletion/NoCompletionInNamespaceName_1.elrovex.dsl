# meta: {"CompletionsAtIndex": []}
namespace ap$$p:
    class Handler:
        pass
