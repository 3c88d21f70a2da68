/*
 * Exercises the tree-sitter parser directly. One test parses a valid and a broken text and
 * inspects the resulting nodes; the other checks that a disposed tree's root node object can be
 * garbage collected.
 */
using System.Runtime.CompilerServices;
using TreeSitter.NET.ElrovexDsl;

namespace ELROVEX.DSL.LSP.Tests.Unit;

public class TreeSitterParserTests
{
    [Fact]
    public void ParseString_ValidAndBrokenText_TreeAndErrorReported()
    {
        // Given
        using var parser = new TreeSitterParser(JSADSL.CreateLanguage());

        // When
        using var valid = parser.ParseString("namespace a\\b:\n    def int f(x):\n        return x\n");
        using var broken = parser.ParseString("namespace :\n    def f():\n        pass\n");

        // Then
        valid.Root.Type.Should().Be("module");
        valid.Root.HasError.Should().BeFalse();
        var namespaceNode = valid.Root.Child(0);
        namespaceNode.Type.Should().Be("namespace_declaration");
        // The C# literal a\\b is the text a\b, so the backslash stays part of the single name
        // node.
        namespaceNode.ChildByFieldName("name")!.Text.Should().Be("a\\b");
        namespaceNode.ChildByFieldName("body")!.Type.Should().Be("declarations_block");
        broken.Root.HasError.Should().BeTrue();
    }

    [Fact]
    public void Dispose_ParsedTree_NodesNoLongerKept()
    {
        // Given
        using var parser = new TreeSitterParser(JSADSL.CreateLanguage());

        // When
        var root = ParseAndDispose(parser);
        // Collect, run finalizers and collect again, so that objects released only by finalizers
        // are also gone before IsAlive is read.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        // Then
        root.IsAlive.Should().BeFalse("a disposed tree's nodes should not stay cached");
    }

    /// <summary>
    /// NoInlining keeps tree and root in their own frame, so no local of the test method still
    /// holds the node once this returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference ParseAndDispose(TreeSitterParser parser)
    {
        using var tree = parser.ParseString("namespace a:\n    def f(x):\n        return x\n");
        return new WeakReference(tree.Root);
    }
}
