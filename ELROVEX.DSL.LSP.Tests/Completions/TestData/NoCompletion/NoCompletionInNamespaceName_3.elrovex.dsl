# meta: {"CompletionsAtIndex": []}
namespace test\na$$me:
    class Handler:
        pass
