# meta: {"CompletionsAtIndex": ["SqlQuery", "ShellCommand"]}
namespace app:
    def check(src):
        Detect(src, SQL_Injection, S$$)
