/*
 * Checks that turning a warning off through workspace/didChangeConfiguration also withdraws it
 * from a document that was already checked. The handler set up in ConfigureClient records each
 * published diagnostic list in _codes, and the test polls that map. It first waits until the
 * UnusedParameter warning appears, then sends the settings change and waits until the same
 * document's list is empty. Both waits share one three-second token, so together they must finish
 * within it.
 */
using System.Collections.Concurrent;
using ELROVEX.DSL.LSP.Tests.Abstract;
using ELROVEX.DSL.LSP.Tests.Utils;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageProtocol.Testing;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;

namespace ELROVEX.DSL.LSP.Tests.Configuration;

/// <summary>
/// workspace/didChangeConfiguration turns an optional warning off for documents already checked.
/// </summary>
public class ConfigurationTests : AbstractElrovexLspTest
{
    /// <summary>The latest published diagnostic codes per document.</summary>
    private readonly ConcurrentDictionary<DocumentUri, string[]> _codes = new();

    /// <summary>
    /// Each publish overwrites the entry for its URI, so _codes holds only the latest list. The
    /// handler runs on the client's side while the test polls, hence the concurrent map. Every
    /// diagnostic is expected to carry a string code.
    /// </summary>
    protected override void ConfigureClient(LanguageClientOptions options) =>
        options.OnPublishDiagnostics(p => { _codes[p.Uri] = p.Diagnostics.Select(d => d.Code!.Value.String).ToArray(); });

    [Fact]
    public async Task UnusedParameterWarningCanBeSwitchedOff()
    {
        var content = TestContent.Parse("namespace a:\n    def f(x):\n        pass\n");
        var (client, _) = await InitializeAsync();
        OpenAllFiles(client, new() { [DocumentUri] = content });
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(3));

        await FluentActions.Awaiting(() => DelayUtils.DelayUntilAsync(() => _codes.GetValueOrDefault(DocumentUri), c => c?.SequenceEqual(["UnusedParameter"]) == true, timeout.Token))
            .Should().NotThrowAsync("the warning should be published first");

        client.DidChangeConfiguration(new DidChangeConfigurationParams
        {
            Settings = JToken.FromObject(new { diagnostics = new { enableUnusedParameterWarning = false } })
        });

        // An empty list is reached only if the server re-checks and republishes the open document.
        // If it only stopped future warnings, the old array would stay and the wait would time
        // out.
        await FluentActions.Awaiting(() => DelayUtils.DelayUntilAsync(() => _codes.GetValueOrDefault(DocumentUri), c => c?.Length == 0, timeout.Token))
            .Should().NotThrowAsync("the warning should be gone after the change");
    }
}
