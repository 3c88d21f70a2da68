# meta: {"CompletionsAtIndex": ["src", "key"]}
namespace app:  # handlers
    def check(src, key):  # entry point
        return s$$rc.filter(SqlQuery)
