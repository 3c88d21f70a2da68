/*
 * Helpers over tree-sitter nodes: turning a node's start and end points into an LSP range, cutting
 * its source text by offsets, testing presence and offset containment, and reaching its first or
 * last child.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace ELROVEX.DSL.LSP;

public static class NodeExtensions
{
    public static Range ToRange(this Node node)
    {
        return new Range((int)node.StartPoint().Row, (int)node.StartPoint().Column, (int)node.EndPoint().Row,
            (int)node.EndPoint().Column);
    }

    /// <summary>
    /// A node counts as present only when it is non-null, not a missing node inserted by the
    /// parser, not null and not of type ERROR.
    /// </summary>
    public static bool IsPresent(this Node? node)
    {
        return node != null && !node.IsMissing() && !node.IsNull() && !IsErrorNode(node);
    }

    public static string GetText(this Node node, string code)
    {
        var start = node.StartOffset();
        var end = node.EndOffset();
        return code.Substring((int)start, (int)(end - start));
    }

    /// <summary>
    /// Both ends are inclusive, so an offset equal to EndOffset, such as a cursor just after the
    /// node, still matches.
    /// </summary>
    public static bool ContainsOffset(this Node node, uint offset)
    {
        return node.StartOffset() <= offset && offset <= node.EndOffset();
    }

    public static Node? FirstChild(this Node node)
    {
        return node.Child(0);
    }

    public static Node? LastChild(this Node node)
    {
        if (node.ChildCount() == 0) return null;

        return node.Child(node.ChildCount() - 1);
    }

    public static bool IsErrorNode(this Node node)
    {
        return node.Type() == "ERROR";
    }
}
