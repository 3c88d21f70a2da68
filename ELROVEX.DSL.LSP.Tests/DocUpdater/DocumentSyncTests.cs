/*
 * Writes a file into a fresh temporary directory, never sends didOpen for it, and asks for hover
 * on it. A non-null result shows the server loaded the text from disk itself.
 */
using ELROVEX.DSL.LSP.Tests.Abstract;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Tests.DocUpdater;

/// <summary>
/// A document the client never opened is read from disk when a request names it.
/// </summary>
public class DocumentSyncTests : AbstractElrovexLspTest
{
    [Fact]
    public async Task NeverOpenedDocumentIsReadFromDisk()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("elrovex-doc-").FullName, "closed.elrovex.dsl");
        await File.WriteAllTextAsync(path, "namespace a:\n    def f(x):\n        return x\n", TestContext.Current.CancellationToken);
        var (client, _) = await InitializeAsync();

        // Position (2, 10) is on the third line at column 10, which lies inside `return` (columns
        // 8 to 13 after the eight-space indent).
        var hover = await client.RequestHover(new HoverParams
        {
            TextDocument = DocumentUri.FromFileSystemPath(path),
            Position = new Position(2, 10)
        }, TestContext.Current.CancellationToken);

        hover.Should().NotBeNull("the `return` keyword is documented");
        Directory.Delete(Path.GetDirectoryName(path)!, true);
    }
}
