/*
 * Checks completion results for each test data file against the labels listed in its test meta.
 * Every file of a case is opened on the client first. Then each file with a marked cursor index
 * gets a completion request at that position. The returned labels must equal the meta's expected
 * set. Cases under `NoCompletion` use the same comparison, so their expected set comes from their
 * own meta as well.
 */
using FluentAssertions;
using ELROVEX.DSL.LSP.Tests.Abstract;
using ELROVEX.DSL.LSP.Tests.Utils;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageProtocol.Testing;
using Xunit;

namespace ELROVEX.DSL.LSP.Tests.Completions;

public class CompletionsTests : AbstractElrovexLspTest
{
    /// <summary>
    /// Groups follow the comments: files expected to yield items, detection-stage files, then
    /// positions inside class, function and namespace signatures or names.
    /// </summary>
    [Theory]
    // tests that should output some  completion items
    [InlineData("ClassCompletions.elrovex.dsl")]
    // function args completions
    [InlineData("FunctionArgsCompletions.elrovex.dsl")]
    //  function completions
    [InlineData("FunctionCompletions.elrovex.dsl")]
    [InlineData("FunctionFilterGrammarCompletions.elrovex.dsl")]
    [InlineData("FunctionFilterArgsGrammarCompletions.elrovex.dsl")]
    [InlineData("FunctionReturnCompletions.elrovex.dsl")]
    [InlineData("FunctionMultipleReturnCompletions.elrovex.dsl")]
    [InlineData("FunctionLastLineReturnCompletions.elrovex.dsl")]
    [InlineData("FunctionReturnWithTypesCompletions.elrovex.dsl")]
    [InlineData("NamespaceCompletions.elrovex.dsl")]
    [InlineData("EmptyNamespaceCompletions.elrovex.dsl")]
    [InlineData("TopLevelCompletions.elrovex.dsl")]
    // detection stage data
    [InlineData("FunctionDetectGrammarCompletions.elrovex.dsl")]
    [InlineData("FunctionDetectArgsCompletions_1.elrovex.dsl")]
    [InlineData("FunctionDetectArgsCompletions_2.elrovex.dsl")]
    [InlineData("FunctionDetectArgsCompletions_3.elrovex.dsl")]
    [InlineData("FunctionInClassDetectArgsCompletions_1.elrovex.dsl")]
    [InlineData("FunctionInClassDetectArgsCompletions_2.elrovex.dsl")]
    [InlineData("FunctionInClassDetectArgsCompletions_3.elrovex.dsl")]
    // test that should NOT output any completion items
    // function class
    [InlineData("NoCompletion/NoCompletionInClassSignature_1.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInClassSignature_2.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInClassSignature_3.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInClassSignature_4.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInClassSignature_5.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInClassSignature_6.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInClassSignature_7.elrovex.dsl")]
    // function global
    [InlineData("NoCompletion/NoCompletionInFuncSignature_1.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInFuncSignature_2.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInFuncSignature_3.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInFuncSignature_4.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInFuncSignature_5.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInFuncSignature_6.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInFuncSignature_7.elrovex.dsl")]
    // namespace
    [InlineData("NoCompletion/NoCompletionInNamespaceName_1.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInNamespaceName_2.elrovex.dsl")]
    [InlineData("NoCompletion/NoCompletionInNamespaceName_3.elrovex.dsl")]
    public async Task Test(string testDataRelPath)
    {
        // One relative path can yield several documents, keyed by uri, all opened so the server
        // sees them together.
        Dictionary<DocumentUri, TestContent> documentsToAnalysis = await GetTestContentAsync(testDataRelPath);
        // Uses the base class's `InitializeAsync`, with no client configuration of this test's
        // own.
        var (client, _) = await InitializeAsync();
        OpenAllFiles(client, documentsToAnalysis);

        foreach ((DocumentUri uri, TestContent content) in documentsToAnalysis)
        {
            // Files without a cursor marker are opened only as context and are not queried.
            if (!content.HasIndex)
                continue;

            var position = content.GetPositionAtIndex();
            var completionList = await client.RequestCompletion(
                new CompletionParams
                {
                    Position = position,
                    TextDocument = uri
                },
                TestContext.Current.CancellationToken
            );
            var meta = content.GetMeta();
            // A missing meta or a missing `CompletionsAtIndex` fails with the file's path in the
            // message rather than a null reference.
            meta.Should().NotBeNull($"no testmeta found for file {uri.Path}");
            meta!.CompletionsAtIndex.Should().NotBeNull($"no completions info in testmeta for file {uri.Path}");
            HashSet<string> expectedLabels = meta.CompletionsAtIndex!;
            // The comparison ignores order; any extra or missing label fails the case.
            completionList.Items
                .Select(item => item.Label)
                .Should()
                .BeEquivalentTo(expectedLabels, "");
            
        }        
        
    }
}
