# meta: {"CompletionsAtIndex": ["pass", "class", "def", "add class...", "add class with base classes...", "add function...", "add function with return type..."]}
namespace app:
    cl$$