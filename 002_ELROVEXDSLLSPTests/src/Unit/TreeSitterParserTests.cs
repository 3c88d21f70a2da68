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
        namespaceNode.ChildByFieldName("name")!.Text.Should().Be("a\\b");
        namespaceNode.ChildByFieldName("body")!.Type.Should().Be("declarations_block");
        broken.Root.HasError.Should().BeTrue();
    }
}
