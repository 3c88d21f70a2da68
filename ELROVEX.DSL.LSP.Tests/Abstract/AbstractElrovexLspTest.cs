/*
 * Base class for language-server tests that start an in-process client and server pair. The server
 * is set up through ServerInitializer.ConfigureElrovexLspServer. Test input is read from the data
 * folder that TestDirectoriesUtils resolves and parsed into TestContent. The usual order is
 * GetTestContentAsync, then InitializeAsync, then OpenAllFiles, because opening documents needs
 * the client that initialization returns.
 */
using OmniSharp.Extensions.JsonRpc.Testing;
using OmniSharp.Extensions.LanguageProtocol.Testing;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Server;
using ELROVEX.DSL.LSP.Tests.Utils;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;

namespace ELROVEX.DSL.LSP.Tests.Abstract;

public abstract class AbstractElrovexLspTest : LanguageProtocolTestBase
{
    protected readonly DocumentUri DocumentUri = DocumentUri.File("test.jds.dsl");

    protected AbstractElrovexLspTest() : base(new JsonRpcTestOptions())
    {
    }

    protected Task<(ILanguageClient, ILanguageServer)> InitializeAsync()
    {
        return Initialize(ConfigureClient, ConfigureServer);
    }

    protected virtual void ConfigureClient(LanguageClientOptions options)
    {
    }

    /// <summary>
    /// If an override does not call the base method, the Elrovex server setup is lost.
    /// </summary>
    protected virtual void ConfigureServer(LanguageServerOptions options)
    {
        ServerInitializer.ConfigureElrovexLspServer(options);
    }

    /// <summary>
    /// A directory path gives one entry per matching file in the directory itself, not in
    /// subfolders, so a directory with no matches gives an empty dictionary. Any other path is read
    /// as a single file.
    /// </summary>
    protected async Task<Dictionary<DocumentUri, TestContent>> GetTestContentAsync(string inputDataRelPath)
    {
        var inputDataPath = GetInputDataAbsPath(inputDataRelPath);
        var dir = new DirectoryInfo(inputDataPath);
        if (dir.Exists) return dir.GetFiles("*.elrovex.dsl").Select(fileInfo =>
        {
            var text = File.ReadAllText(fileInfo.FullName);
            return (DocumentUri.FromFileSystemPath(fileInfo.FullName), TestContent.Parse(text));
        }).ToDictionary();

        var fullText = await File.ReadAllTextAsync(inputDataPath, CancellationToken);
        return new Dictionary<DocumentUri, TestContent>
        {
            [DocumentUri.FromFileSystemPath(inputDataPath)] = TestContent.Parse(fullText)
        };
    }

    protected static string GetInputDataAbsPath(string relPath)
    {
        return Path.Combine(TestDirectoriesUtils.GetCurrentNamespaceTestDataPath(), relPath);
    }

    /// <summary>
    /// Sends one didOpen notification per entry, with language id "dsl", so the server holds every
    /// document before requests are made.
    /// </summary>
    protected void OpenAllFiles(ILanguageClient client, Dictionary<DocumentUri, TestContent> documentsToAnalysis)
    {
        foreach (var (documentUri, testContent) in documentsToAnalysis)
            client.DidOpenTextDocument(new DidOpenTextDocumentParams
            {
                TextDocument = new TextDocumentItem
                {
                    LanguageId = "dsl",
                    Text = testContent.Code,
                    Uri = documentUri
                }
            });
    }
}
