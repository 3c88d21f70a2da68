/*
 * Owns a parsed Tree and its wrapped root; Dispose evicts the root's wrappers from the node cache
 * before disposing the native tree.
 */
using TreeSitter;

namespace TreeSitter.NET.ElrovexDsl;

internal class TreeSitterTree : ITree
{
    internal TreeSitterTree(Tree tree, string source)
    {
        this.tree = tree;
        Root = TreeSitterNode.GetOrCreate(tree.RootNode(), source);
    }
    private readonly Tree tree;
    public void Dispose()
    {
        ((TreeSitterNode)Root).Release();
        tree.Dispose();
    }
    public INode Root { get; }
}
