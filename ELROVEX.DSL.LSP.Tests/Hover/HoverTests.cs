/*
 * Opens every hover test case and, for each document carrying an index marker, requests hover at
 * that marked position. Documents without a marker are skipped. The test asserts only that some
 * hover result comes back, not its contents, so it checks that hover is offered at each marked
 * spot.
 */
using FluentAssertions;

using ELROVEX.DSL.LSP.Tests.Abstract;

using OmniSharp.Extensions.LanguageProtocol.Testing;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

using Xunit;

namespace ELROVEX.DSL.LSP.Tests.Hover;

public class HoverTests: AbstractElrovexLspTest
{
    [Theory]
    [InlineData("Class.elrovex.dsl")]
    [InlineData("Detect.elrovex.dsl")]
    [InlineData("DetectGrammar.elrovex.dsl")]
    [InlineData("DetectVulnerType.elrovex.dsl")]
    [InlineData("Filter.elrovex.dsl")]
    [InlineData("FilterGrammar.elrovex.dsl")]
    [InlineData("Func.elrovex.dsl")]
    [InlineData("Namespace.elrovex.dsl")]
    [InlineData("Pass.elrovex.dsl")]
    public async Task Test(string testDataRelPath)
    {
        var documentsToAnalysis = await GetTestContentAsync(testDataRelPath);
        var (client, _) = await InitializeAsync();
        
        OpenAllFiles(client, documentsToAnalysis);
        
        foreach (var (documentUri, testContent) in documentsToAnalysis)
        {
            if (!testContent.HasIndex)
            {
                continue;
            }
            
            // The position comes from the marker found in the test content; HasIndex is checked
            // first because a document may have none.
            var position = testContent.GetPositionAtIndex();
            
            var response = await client.RequestHover(new HoverParams
            {
                Position = position,
                TextDocument = documentUri
            }, TestContext.Current.CancellationToken);
            
            // A null response means the server offered no hover at the marked position; the
            // message names the document.
            response.Should().NotBeNull("no hover for document " + documentUri.Path);
        }
    }
}
