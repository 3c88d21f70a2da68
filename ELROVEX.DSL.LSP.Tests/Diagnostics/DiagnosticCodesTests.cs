/*
 * Runs each DSL test case through a language client and collects the diagnostics the server
 * publishes for every opened document. Each diagnostic becomes a marker named by its severity and
 * code, and the marked-up text is checked against expected test data. ConfigureClient's publish
 * handler and Test share the _diagnostics dictionary, keyed by document URI. Test opens the files
 * and waits at most three seconds until the dictionary holds as many entries as there were
 * documents, then reads each entry.
 */
using System.Collections.Concurrent;

using FluentAssertions;

using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Tests.Abstract;
using ELROVEX.DSL.LSP.Tests.Utils;

using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

using Xunit;

namespace ELROVEX.DSL.LSP.Tests.Diagnostics;

public class DiagnosticCodesTests: AbstractElrovexLspTest
{
    /// <summary>
    /// Shared between the publish handler and the test body. Each URI keeps only its latest
    /// published set, because a later publication replaces the earlier one rather than adding to
    /// it.
    /// </summary>
    private readonly ConcurrentDictionary<DocumentUri, IEnumerable<Diagnostic>> _diagnostics =
        new ConcurrentDictionary<DocumentUri, IEnumerable<Diagnostic>>();

    [Theory]
    [InlineData("Syntax/class.elrovex.dsl")]
    [InlineData("Syntax/namespace_0.elrovex.dsl")]
    [InlineData("Syntax/namespace_1.elrovex.dsl")]
    [InlineData("Syntax/namespace_2.elrovex.dsl")]
    [InlineData("Syntax/namespace_3.elrovex.dsl")]
    [InlineData("Syntax/function.elrovex.dsl")]
    [InlineData("Syntax/detect.elrovex.dsl")]
    [InlineData("Syntax/filter.elrovex.dsl")]
    [InlineData("Syntax/return.elrovex.dsl")]

    [InlineData("Semantic/Errors/detect.elrovex.dsl")]
    [InlineData("Semantic/Errors/nested.elrovex.dsl")]
    [InlineData("Semantic/Errors/parameters.elrovex.dsl")]
    [InlineData("Semantic/Errors/return.elrovex.dsl")]
    [InlineData("Semantic/Errors/typecheck.elrovex.dsl")]
    [InlineData("Semantic/Errors/filter.elrovex.dsl")]
    [InlineData("Semantic/Errors/Redeclaration/simple.elrovex.dsl")]
    [InlineData("Semantic/Errors/Redeclaration/override.elrovex.dsl")]
    [InlineData("Semantic/Errors/Redeclaration/MultipleFiles/")]

    [InlineData("Semantic/Warnings/pass.elrovex.dsl")]
    [InlineData("Semantic/Warnings/parameters.elrovex.dsl")]
    public async Task Test(string testDataRelPath)
    {
        // The returned collection is keyed by document URI, and its Count is the number of
        // diagnostic entries the wait below expects.
        var documentsToAnalysis = await GetTestContentAsync(testDataRelPath);

        var (client, _) = await InitializeAsync();

        OpenAllFiles(client, documentsToAnalysis);
        
        // Wait until all files are analyzed.
        var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(3));
        // The timeout bounds the wait when the server never publishes for some document; the
        // ContainKey assertion below then names the missing document.
        await _diagnostics.DelayUntilCountAsync(documentsToAnalysis.Count, cancellationTokenSource.Token);
        
        foreach (var (source, content) in documentsToAnalysis)
        {
            _diagnostics.Should()
                        .ContainKey(source, "no diagnostics for document got");
            
            var diagnostics = _diagnostics[source].ToList();

            var actual = new ActualTestResult(content.Code);

            foreach (var diagnostic in diagnostics)
            {
                // A diagnostic must carry a string code that parses as a DiagnosticCodes member
                // name. Enum.TryParse also accepts numeric strings, even ones no member defines.
                Enum.TryParse<DiagnosticCodes>(diagnostic.Code!.Value.String, out var code)
                    .Should()
                    .BeTrue("unknown diagnostic code");

                var range = diagnostic.Range;
                var severityText = GetSeverityText(diagnostic.Severity);
                // The marker name joins the severity text and the code name, so a Warning whose
                // code parses to member M becomes "warning_M". The marker spans the diagnostic's
                // start and end positions.
                actual.AddMarker($"{severityText}_{code}", 
                                  line: range.Start.Line, 
                                  column: range.Start.Character,
                                  endLine: range.End.Line,
                                  endColumn: range.End.Character);
            }
            
            // The marked-up text for this document is compared with expected data looked up by the
            // document's path, so the expectation covers every diagnostic and its exact range.
            TestDataComparer.AssertTextEquals(source.Path, actual);
        }
    }

    protected override void ConfigureClient(LanguageClientOptions options)
    {
        options.ClientCapabilities.TextDocument = new TextDocumentClientCapabilities()
        {
            SemanticTokens = new Supports<SemanticTokensCapability>(true)
        };
        
        options.OnPublishDiagnostics(diagnostics => {
            // The update delegate ignores the old value and stores the new list. The server may
            // publish several times for one document, and only the final list is kept.
            _diagnostics.AddOrUpdate(diagnostics.Uri, 
                                      diagnostics.Diagnostics,
                                      (_, _) => diagnostics.Diagnostics);
        });
    }
    
    
    /// <summary>
    /// A null severity falls through to the default arm and throws, so every published diagnostic
    /// must carry a severity.
    /// </summary>
    private string GetSeverityText(DiagnosticSeverity? severity)
    {
        return severity switch
               {
                   DiagnosticSeverity.Error => "error",
                   DiagnosticSeverity.Warning => "warning",
                   DiagnosticSeverity.Information => "info",
                   DiagnosticSeverity.Hint => "hint",
                   _ => throw new ArgumentOutOfRangeException(nameof(severity), severity, null)
               };
    }
}
