// Stands in for the Tree-sitter .NET binding: a small replacement written for this project,
// P/Invoke over Debian's libtree-sitter (0.20.7).
namespace TreeSitter;

/// <summary>
/// The native tree is deleted only by the finalizer. Every Node holds a reference to its Tree, so
/// the finalizer cannot run while any node of the tree is still reachable; Dispose therefore frees
/// nothing, and a tree disposed while other threads still walk its nodes stays valid for them.
/// </summary>
public class Tree : IDisposable
{
    private readonly long pressure;

    internal nint Handle { get; }

    internal Tree(nint handle, int textLength)
    {
        Handle = handle;
        // A rough estimate of the native size, so the GC runs often enough to release old trees.
        pressure = Math.Max(4096L, textLength * 32L);
        GC.AddMemoryPressure(pressure);
    }

    public Node RootNode() => new Node(Native.ts_tree_root_node(Handle), this);

    /// <summary>
    /// Does not free the native tree; see the class comment.
    /// </summary>
    public void Dispose() { }

    ~Tree()
    {
        Native.ts_tree_delete(Handle);
        GC.RemoveMemoryPressure(pressure);
    }
}
