/*
 * Checks that on-type formatting after a newline returns one indent unit for the parsed test
 * files. Each case loads the files, starts the server, opens the files, then sends the request at
 * each file's marked index.
 */
using FluentAssertions;
using ELROVEX.DSL.LSP.Tests.Abstract;
using OmniSharp.Extensions.LanguageProtocol.Testing;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Tests.AutoIndent;

public class AutoIndentTest : AbstractElrovexLspTest
{
    private static string[] _filesToTest = ["Class.elrovex.dsl", "Function.elrovex.dsl", "Namespace.elrovex.dsl"];

    /// <summary>
    /// Three files times four option combinations (spaces or tabs, tab size 2 or 4) gives twelve
    /// cases.
    /// </summary>
    public static IEnumerable<object[]> GetTestData
    {
        get
        {
            foreach (var fileName in _filesToTest)
            {
                yield return [fileName, true, 2];
                yield return [fileName, true, 4];
                yield return [fileName, false, 2];
                yield return [fileName, false, 4];
            }
        }
    }

    [Theory]
    [MemberData(nameof(GetTestData))]
    public async Task Test(string testDataRelPath, bool useSpaces, int tabSize)
    {
        var documentsToAnalysis = await GetTestContentAsync(testDataRelPath);

        var (client, _) = await InitializeAsync();

        OpenAllFiles(client, documentsToAnalysis);

        foreach (var (uri, testContent) in documentsToAnalysis)
        {
            // Files without a marked index are skipped, so a case where no file has one passes
            // without any assertion.
            if (!testContent.HasIndex) continue;

            var position = testContent.GetPositionAtIndex();

            // DocumentOnTypeFormatting
            var onTypeResult = await client.RequestDocumentOnTypeFormatting(new DocumentOnTypeFormattingParams
            {
                Position = position,
                TextDocument = uri,
                Character = "\n",
                Options = new FormattingOptions
                {
                    InsertSpaces = useSpaces,
                    TabSize = tabSize
                }
            }, TestContext.Current.CancellationToken);


            onTypeResult.Should().NotBeNull($"no indent for document {uri.Path}");
            onTypeResult.Should().NotBeEmpty($"no indent for document {uri.Path}");

            // Only the first edit is checked. For example, spaces with tab size 4 expects four
            // spaces, while tabs expect a single "\t" whatever the tab size.
            var firstEdit = onTypeResult!.First();
            if (useSpaces) firstEdit.NewText.Should().Be(new string(' ', tabSize), "wrong indention");
            else firstEdit.NewText.Should().Be("\t", "");
        }
    }
}
