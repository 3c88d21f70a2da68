// Stands in for the Tree-sitter .NET binding: a small replacement written for this project,
// P/Invoke over Debian's libtree-sitter (0.20.7).
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace TreeSitter;

/// <summary>
/// A position in the source: zero-based row, and column in UTF-16 code units.
/// </summary>
public readonly record struct Point(uint Row, uint Column);

/// <summary>
/// One syntax node. Offsets and columns are in UTF-16 code units (the tree is parsed as UTF-16, so
/// native byte values are halved). Methods that find no node return null. Two Node objects are
/// equal when they denote the same native node (same tree and node id, as ts_node_eq compares).
/// </summary>
public sealed class Node : IEquatable<Node>
{
    // ts_node_type returns pointers into the grammar's static tables, so one string per pointer.
    private static readonly ConcurrentDictionary<nint, string> typeNames = new();

    private readonly TSNode native;
    // Keeps the native tree alive for as long as this node can be used (see Tree).
    private readonly Tree tree;

    internal Node(TSNode native, Tree tree)
    {
        this.native = native;
        this.tree = tree;
    }

    internal TSNode Raw => native;
    internal Tree Tree => tree;

    public string Type()
    {
        var name = Alive(Native.ts_node_type(native));
        return typeNames.GetOrAdd(name, ptr => Marshal.PtrToStringUTF8(ptr) ?? "");
    }

    public string Text(string source) => source.Substring((int)StartOffset(), (int)(EndOffset() - StartOffset()));

    public uint StartOffset() => Alive(Native.ts_node_start_byte(native)) / 2;
    public uint EndOffset() => Alive(Native.ts_node_end_byte(native)) / 2;
    public Point StartPoint() => ToPoint(Alive(Native.ts_node_start_point(native)));
    public Point EndPoint() => ToPoint(Alive(Native.ts_node_end_point(native)));

    public bool IsNull() => Alive(Native.ts_node_is_null(native));
    public bool IsMissing() => Alive(Native.ts_node_is_missing(native));
    public bool IsNamed() => Alive(Native.ts_node_is_named(native));
    public bool HasError() => Alive(Native.ts_node_has_error(native));

    public Node? Parent() => Wrap(Native.ts_node_parent(native));
    public uint ChildCount() => Alive(Native.ts_node_child_count(native));
    public Node? Child(uint index) => Wrap(Native.ts_node_child(native, index));

    public IReadOnlyList<Node> Children() => CollectChildren(false, 0);
    public IReadOnlyList<Node> NamedChildren() => CollectChildren(true, 0);

    public Node? ChildByFieldName(string fieldName) =>
        Wrap(Native.ts_node_child_by_field_name(native, fieldName, (uint)System.Text.Encoding.UTF8.GetByteCount(fieldName)));

    public bool TryGetChildByFieldName(string fieldName, [MaybeNullWhen(false)] out Node child)
    {
        child = ChildByFieldName(fieldName);
        return child != null;
    }

    /// <summary>
    /// Every child stored under the field, in source order; empty when the grammar has no such field.
    /// </summary>
    public IReadOnlyList<Node> ChildrenByFieldName(string fieldName)
    {
        var language = Native.ts_tree_language(tree.Handle);
        var fieldId = Native.ts_language_field_id_for_name(language, fieldName,
            (uint)System.Text.Encoding.UTF8.GetByteCount(fieldName));
        return fieldId == 0 ? [] : CollectChildren(false, fieldId);
    }

    /// <summary>
    /// The smallest node that spans the given UTF-16 range.
    /// </summary>
    public Node DescendantForOffsetRange(uint start, uint end) =>
        new Node(Native.ts_node_descendant_for_byte_range(native, start * 2, end * 2), tree);

    /// <summary>
    /// The S-expression of the subtree, as ts_node_string prints it.
    /// </summary>
    public override string ToString()
    {
        var ptr = Native.ts_node_string(native);
        try
        {
            return Marshal.PtrToStringUTF8(ptr) ?? "";
        }
        finally
        {
            Native.free(ptr);
            GC.KeepAlive(this);
        }
    }

    public bool Equals(Node? other) => other is not null && native.Id == other.native.Id && native.Tree == other.native.Tree;
    public override bool Equals(object? obj) => obj is Node other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(native.Id, native.Tree);
    public static bool operator ==(Node? left, Node? right) => left is null ? right is null : left.Equals(right);
    public static bool operator !=(Node? left, Node? right) => !(left == right);

    /// <summary>
    /// Walks the children with a tree cursor, which also reports fields that reach a child through
    /// hidden grammar rules. A fieldId of 0 means any field.
    /// </summary>
    private List<Node> CollectChildren(bool namedOnly, ushort fieldId)
    {
        var result = new List<Node>();
        var cursor = Native.ts_tree_cursor_new(native);
        try
        {
            if (!Native.ts_tree_cursor_goto_first_child(ref cursor)) return result;
            do
            {
                if (fieldId != 0 && Native.ts_tree_cursor_current_field_id(ref cursor) != fieldId) continue;
                var child = Native.ts_tree_cursor_current_node(ref cursor);
                if (namedOnly && !Native.ts_node_is_named(child)) continue;
                result.Add(new Node(child, tree));
            } while (Native.ts_tree_cursor_goto_next_sibling(ref cursor));
            return result;
        }
        finally
        {
            Native.ts_tree_cursor_delete(ref cursor);
            GC.KeepAlive(this);
        }
    }

    private Node? Wrap(TSNode node) => Native.ts_node_is_null(node) ? null : new Node(node, tree);

    private static Point ToPoint(TSPoint point) => new Point(point.Row, point.Column / 2);

    /// <summary>
    /// Called with a native result, so this node (and with it the tree) stays reachable until the
    /// native call has returned and the finalizer cannot free the tree in the middle of it.
    /// </summary>
    private T Alive<T>(T value)
    {
        GC.KeepAlive(this);
        return value;
    }
}
