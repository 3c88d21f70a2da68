/*
 * Asks for the definition and the references of parameter y and compares the returned ranges with
 * the spans marked in the test text. In that text, $$ gives the request position and [| |] the
 * expected ranges, which GetPositionAtIndex and GetRanges read back.
 */
using ELROVEX.DSL.LSP.Tests.Abstract;
using OmniSharp.Extensions.LanguageProtocol.Testing;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Tests.Navigation;

/// <summary>
/// Navigation between a parameter's declaration and its uses, inside one function.
/// </summary>
public class NavigationTests : AbstractElrovexLspTest
{
    [Fact]
    public async Task DefinitionOfParameterUseIsItsDeclaration()
    {
        var content = TestContent.Parse("namespace a:\n    def f(x, [|y|]):\n        Detect(x, XSS, HtmlText)\n        return y$$\n    def g(z):\n        return z\n");
        var (client, _) = await InitializeAsync();
        OpenAllFiles(client, new() { [DocumentUri] = content });

        var result = await client.RequestDefinition(new DefinitionParams
        {
            TextDocument = DocumentUri,
            Position = content.GetPositionAtIndex()
        }, TestContext.Current.CancellationToken);

        result.Should().NotBeNull("no definition found");
        // Equal checks both order and count, so only one location is accepted: the y in f's
        // parameter list. The x and g's z must not appear.
        result!.Select(l => l.Location!.Range).Should().Equal(content.GetRanges(""));
    }

    [Fact]
    public async Task ReferencesOfParameterIncludeDeclaration()
    {
        var content = TestContent.Parse("namespace a:\n    def f(x, [|$$y|]):\n        Detect([|y|], XSS, HtmlText)\n        return [|y|].filter(Url)\n");
        var (client, _) = await InitializeAsync();
        OpenAllFiles(client, new() { [DocumentUri] = content });

        var result = await client.RequestReferences(new ReferenceParams
        {
            TextDocument = DocumentUri,
            Position = content.GetPositionAtIndex(),
            Context = new ReferenceContext { IncludeDeclaration = true }
        }, TestContext.Current.CancellationToken);

        result.Should().NotBeNull("no references found");
        // With IncludeDeclaration set, the declaration is one of the three expected spans.
        // BeEquivalentTo ignores the order in which the server returns them.
        result!.Select(l => l.Range).Should().BeEquivalentTo(content.GetRanges(""));
    }
}
