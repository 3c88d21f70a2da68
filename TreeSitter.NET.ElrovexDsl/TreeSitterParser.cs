/*
 * Adapts the tree-sitter Parser to IParser: ParseString parses with no previous tree and pairs the
 * result with its source text.
 */
using TreeSitter;

namespace TreeSitter.NET.ElrovexDsl;

public class TreeSitterParser : IParser
{
    private readonly Parser parser;

    public TreeSitterParser(Language lang)
    {
        parser = new Parser(lang);
    }

    public void Dispose() => parser.Dispose();

    public ITree ParseString(string text)
    {
        return new TreeSitterTree(parser.ParseString(text, null), text);
    }
}
