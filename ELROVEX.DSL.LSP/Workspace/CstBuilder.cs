/*
 * Parses DSL source into a tree-sitter tree, keeping one parser for the instance's lifetime.
 */
using TreeSitter;
using TreeSitter.NET.ElrovexDsl;

namespace ELROVEX.DSL.LSP.Workspace;

public class CstBuilder : ICstBuilder
{
    private readonly Parser _elrovexDslParser = new(JSADSL.CreateLanguage());

    public Tree BuildTreeByCode(string code)
    {
        return _elrovexDslParser.ParseString(code);
    }
}
