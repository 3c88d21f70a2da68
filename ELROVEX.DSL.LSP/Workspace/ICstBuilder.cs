/*
 * Builds a TreeSitter tree from code text, and the result may be null.
 */
using TreeSitter;

namespace ELROVEX.DSL.LSP.Workspace;

public interface ICstBuilder
{
    Tree? BuildTreeByCode(string code);
}
