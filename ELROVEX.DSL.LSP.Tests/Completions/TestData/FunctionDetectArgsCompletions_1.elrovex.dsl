# meta: {"CompletionsAtIndex": ["src", "sink"]}
namespace app:
    def check(src, key, sink):
        Detect(s$$)
