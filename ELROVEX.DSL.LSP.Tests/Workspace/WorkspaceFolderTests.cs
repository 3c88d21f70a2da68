using System.Collections.Concurrent;
using ELROVEX.DSL.LSP.Tests.Abstract;
using ELROVEX.DSL.LSP.Tests.Utils;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace ELROVEX.DSL.LSP.Tests.Workspace;

/// <summary>
/// Files in a workspace folder are checked at startup without being opened.
/// </summary>
public class WorkspaceFolderTests : AbstractElrovexLspTest
{
    private readonly string _folder = Directory.CreateTempSubdirectory("elrovex-ws-").FullName;
    private readonly ConcurrentDictionary<DocumentUri, Container<Diagnostic>> _diagnostics = new();

    protected override void ConfigureClient(LanguageClientOptions options)
    {
        // The client stand-in sends RootUri as the one workspace folder.
        options.RootUri = DocumentUri.FromFileSystemPath(_folder);
        options.WorkspaceFolders = true;
        options.OnPublishDiagnostics(p => { _diagnostics[p.Uri] = p.Diagnostics; });
    }

    [Fact]
    public async Task UnopenedFilesAreChecked()
    {
        // Every file under the folder is loaded and checked, not only the first one.
        var first = Path.Combine(_folder, "first.elrovex.dsl");
        var second = Path.Combine(_folder, "second.elrovex.dsl");
        await File.WriteAllTextAsync(first, "namespace a:\n    def f():\n        return y\n", TestContext.Current.CancellationToken);
        await File.WriteAllTextAsync(second, "namespace b:\n    def g(x):\n        pass\n", TestContext.Current.CancellationToken);
        var (_, server) = await InitializeAsync();
        try
        {
            var firstUri = DocumentUri.FromFileSystemPath(first);
            var secondUri = DocumentUri.FromFileSystemPath(second);
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            await FluentActions.Awaiting(() => DelayUtils.DelayUntilAsync(() => _diagnostics.ContainsKey(firstUri) && _diagnostics.ContainsKey(secondUri), timeout.Token))
                .Should().NotThrowAsync("the unopened files should get diagnostics");

            _diagnostics[firstUri].Select(d => (d.Code!.Value.String, d.Range))
                .Should().Equal(("UnknownIdentifier", new Range(2, 15, 2, 16)));
            _diagnostics[secondUri].Select(d => d.Code!.Value.String).Should().Equal("UnusedParameter");

            // A file created empty and written afterwards is checked with what was written.
            var third = Path.Combine(_folder, "third.elrovex.dsl");
            var thirdUri = DocumentUri.FromFileSystemPath(third);
            using var written = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            await File.WriteAllTextAsync(third, "", TestContext.Current.CancellationToken);
            await DelayUtils.DelayUntilAsync(() => _diagnostics.ContainsKey(thirdUri), written.Token);
            await File.WriteAllTextAsync(third, "namespace c:\n    def h(z):\n        pass\n", TestContext.Current.CancellationToken);
            await FluentActions.Awaiting(() => DelayUtils.DelayUntilAsync(() => _diagnostics[thirdUri].Any(), written.Token))
                .Should().NotThrowAsync("the written content should be checked");
        }
        finally
        {
            // Disposing the server leaves its file watcher running, so the watcher is stopped
            // first and deleting the folder reaches no server.
            (server.GetService(typeof(IWorkspaceWatcher)) as IDisposable)?.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
