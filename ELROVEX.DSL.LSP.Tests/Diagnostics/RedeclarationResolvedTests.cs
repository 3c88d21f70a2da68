/*
 * Opens two documents at different URIs, each declaring f in namespace a, and waits until both
 * report exactly FunctionRedeclaration. It then renames the function in the second file only. The
 * final wait passes only once the first, untouched file has been republished with no diagnostics,
 * so the server has to re-check other documents after a change, not just the edited one.
 */
using System.Collections.Concurrent;
using ELROVEX.DSL.LSP.Tests.Abstract;
using ELROVEX.DSL.LSP.Tests.Utils;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Tests.Diagnostics;

/// <summary>
/// A redeclaration across two files disappears from both once one of them is changed.
/// </summary>
public class RedeclarationResolvedTests : AbstractElrovexLspTest
{
    private readonly ConcurrentDictionary<DocumentUri, string[]> _codes = new();

    protected override void ConfigureClient(LanguageClientOptions options) =>
        options.OnPublishDiagnostics(p => { _codes[p.Uri] = p.Diagnostics.Select(d => d.Code!.Value.String).ToArray(); });

    [Fact]
    public async Task ResolvedRedeclarationIsClearedInTheOtherFile()
    {
        var first = DocumentUri.File("/first.elrovex.dsl");
        var second = DocumentUri.File("/second.elrovex.dsl");
        var (client, _) = await InitializeAsync();
        foreach (var uri in new[] { first, second })
            client.DidOpenTextDocument(new DidOpenTextDocumentParams
            {
                TextDocument = new TextDocumentItem { Uri = uri, LanguageId = "dsl", Version = 1, Text = "namespace a:\n    def f(x):\n        return x\n" }
            });
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(3));
        // Both entries must be present and each must hold that single code; a missing URI keeps
        // the wait going.
        await DelayUtils.DelayUntilAsync(() => _codes.Count == 2 && _codes.Values.All(c => c.SequenceEqual(["FunctionRedeclaration"])), timeout.Token);

        // A change event without a range replaces the whole text, and declaring g instead of f
        // leaves only one f in namespace a.
        client.DidChangeTextDocument(new DidChangeTextDocumentParams
        {
            TextDocument = new OptionalVersionedTextDocumentIdentifier { Uri = second, Version = 2 },
            ContentChanges = new Container<TextDocumentContentChangeEvent>(
                new TextDocumentContentChangeEvent { Text = "namespace a:\n    def g(x):\n        return x\n" })
        });

        await FluentActions.Awaiting(() => DelayUtils.DelayUntilAsync(() => _codes.Values.All(c => c.Length == 0), timeout.Token))
            .Should().NotThrowAsync("the first file no longer has a redeclaration");
    }
}
