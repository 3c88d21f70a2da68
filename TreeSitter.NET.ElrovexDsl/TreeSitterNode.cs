/*
 * Wraps native tree-sitter nodes as INode objects and caches one wrapper per Node in a
 * process-wide dictionary, so repeated lookups of a node return the same instance. Building a
 * wrapper eagerly wraps its whole subtree through GetOrCreate and captures text, type and string
 * form up front. Field lookups are resolved lazily and memoised per wrapper. Release evicts a
 * wrapper and its descendants from the cache when the owning tree is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace TreeSitter.NET.ElrovexDsl;

internal class TreeSitterNode : INode, IEquatable<TreeSitterNode>
{
    /// <summary>
    /// Static, so a tree's wrappers are released from it when the tree is disposed.
    /// </summary>
    private static readonly ConcurrentDictionary<Node, TreeSitterNode> nodes = new ConcurrentDictionary<Node, TreeSitterNode>();

    /// <summary>
    /// GetOrAdd may run the factory more than once under contention, but only one result is stored
    /// and returned to every caller; the stored wrapper keeps the sourceText it was built with.
    /// </summary>
    internal static INode GetOrCreate(Node node, string sourceText)
    {
        return nodes.GetOrAdd(node, key => new TreeSitterNode(key, sourceText));
    }

    /// <summary>
    /// Drops this wrapper and every wrapper below it from the cache.
    /// </summary>
    internal void Release()
    {
        nodes.TryRemove(node, out _);
        // Named children and field-lookup results are also among the children, so walking the
        // children reaches them too.
        foreach (var child in children) ((TreeSitterNode)child).Release();
    }

    private readonly Node node;
    private readonly string sourceText;
    private readonly string strRepr;
    /// <summary>
    /// Filled on the first successful lookup of each field; failed lookups are not stored, so they
    /// query the native node every time.
    /// </summary>
    private readonly Dictionary<string, INode> childrenMap = new Dictionary<string, INode>();
    private readonly List<INode> children;
    private readonly List<INode> namedChildren;

    private TreeSitterNode(Node node, string sourceText)
    {
        this.node = node;
        this.sourceText = sourceText;
        Text = node.Text(sourceText);
        Type = node.Type();
        // Each GetOrCreate call builds that child's own subtree first, so constructing the root
        // wraps the entire tree.
        children = node.Children().Select(childNode => GetOrCreate(childNode, sourceText)).ToList();
        namedChildren = node.NamedChildren().Select(childNode => GetOrCreate(childNode, sourceText)).ToList();
        // Captured at construction so ToString makes no native call later.
        strRepr = node.ToString();
    }

    public string Text { get; }
    public string Type { get; }
    public IReadOnlyCollection<INode> Children => children;
    public IReadOnlyCollection<INode> NamedChildren => namedChildren;

    public INode Child(int index) => children[index];
    public INode NamedChild(int index) => namedChildren[index];

    public int ChildrenCount => children.Count;

    public int NamedChildrenCount => namedChildren.Count;

    public INode? ChildByFieldName(string fieldName)
    {
        return TryGetChildByFieldName(fieldName, out var result) ? result : null;
    }

    public bool TryGetChildByFieldName(string fieldName, out INode? childNode)
    {
        if (childrenMap.TryGetValue(fieldName, out childNode)) return true;

        // Not found in existing dictionary, search in tree
        if (!node.TryGetChildByFieldName(fieldName, out var foundNode)) return false;

        childNode = GetOrCreate(foundNode, sourceText);
        childrenMap[fieldName] = childNode;
        return true;

    }

    /// <summary>
    /// Unlike the other properties, this queries the native node on every access.
    /// </summary>
    public bool HasError => node.HasError();
    public override string ToString() => strRepr;

    /// <summary>
    /// Hash and equality follow the wrapped Node, which is also the cache key, so two wrappers of
    /// the same node compare equal.
    /// </summary>
    public override int GetHashCode() => node.GetHashCode();

    public bool Equals(TreeSitterNode? other)
    {
        if (other is null) return false;
        return Equals(node,other.node);
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj)) return true;
        return obj is TreeSitterNode other && Equals(other);
    }
}
