/*
 * Runs language-server code-action cases end to end and compares the edited document with an
 * expected file. Each case opens its input file on a client, then waits for diagnostics to arrive
 * through the publish handler. It then requests code actions at the marked cursor and picks one,
 * by title when the test meta names it. That action's workspace edit is applied to a local copy of
 * the text held in `_currentDocumentContents`. The result is written to a temp file and compared
 * with the expected file.
 */
using System.Text;
using FluentAssertions;
using ELROVEX.DSL.LSP.Tests.Abstract;
using ELROVEX.DSL.LSP.Tests.Utils;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using System.Collections.Concurrent;
using Xunit;

namespace ELROVEX.DSL.LSP.Tests.CodeActions;

/// <summary>
/// Cases are `InlineData` prefixes; `.input` and `.expected` suffixes are added to find both files
/// under the namespace's test data path.
/// </summary>
public class CodeActionTests : AbstractElrovexLspTest
{
    /// <summary>
    /// Client-side text of each document, keyed by uri; `ApplyEdit` rewrites it and the server is
    /// never told.
    /// </summary>
    private readonly Dictionary<DocumentUri, string> _currentDocumentContents = new();
    /// <summary>
    /// Latest diagnostics per uri, written by the publish handler while the test reads it.
    /// </summary>
    private readonly ConcurrentDictionary<DocumentUri, IEnumerable<Diagnostic>> _diagnostics = [];

    private Task<(ILanguageClient Client, ILanguageServer Server)> InitializeAsync()
    {
        return Initialize(ConfigureClient, ConfigureServer);
    }

    protected override void ConfigureClient(LanguageClientOptions options)
    {
        options.ClientCapabilities.TextDocument = new TextDocumentClientCapabilities
        {
            SemanticTokens = new(true)
        };
        // A later publication for the same uri replaces the earlier one, so the map holds one
        // entry per document.
        options.OnPublishDiagnostics(diagnostics =>
        {
            _diagnostics.AddOrUpdate(diagnostics.Uri, diagnostics.Diagnostics, (_, _) => diagnostics.Diagnostics);
        });
    }

    [Theory]
    [InlineData("RemoveUnnecessaryPass/simple")]
    [InlineData("RemoveUnnecessaryPass/class")]
    [InlineData("RemoveUnnecessaryPass/namespace")]
    [InlineData("RenameUnusedParameter/single")]
    [InlineData("RenameUnusedParameter/rename_with_underscore")]
    public async Task Test(string testCase)
    {
        string inputFile = testCase + ".input.elrovex.dsl";
        string expectedFile = testCase + ".expected.elrovex.dsl";
        var documentsToAnalysis = await GetTestContentAsync(inputFile);
        var inputContent = await GetTestContentAsync(inputFile);
        string expectedContent = await File.ReadAllTextAsync(
            Path.Combine(TestDirectoriesUtils.GetCurrentNamespaceTestDataPath(), expectedFile),
            TestContext.Current.CancellationToken);

        var (client, _) = await InitializeAsync();
        // Only the first document of the case is queried, edited and compared.
        var uri = inputContent.Keys.First();
        var content = inputContent.Values.First();
        _currentDocumentContents[uri] = content.Code;
        OpenAllFiles(client, inputContent);

        var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(3));
        // Passes the document count and a token that cancels after three seconds, so a server that
        // never publishes does not hang the test.
        await _diagnostics.DelayUntilCountAsync(documentsToAnalysis.Count, cancellationTokenSource.Token);
        // The range is empty, start equal to end, at the index marked in the input.
        var position = content.GetPositionAtIndex();
        // The context carries the diagnostics of whichever map entry enumerates first; with one
        // open document these are its own.
        var codeActionResults = await client.RequestCodeAction(
            new CodeActionParams
            {
                TextDocument = new TextDocumentIdentifier { Uri = uri },
                Range = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range
                {
                    Start = position,
                    End = position
                },
                Context = new CodeActionContext
                {
                    Diagnostics = new Container<Diagnostic>(
                        _diagnostics.Values.First())
                }
            },
            TestContext.Current.CancellationToken);
        
        codeActionResults.Should().NotBeEmpty("No code actions found");
        
        CommandOrCodeAction action;
        string? actionTitle = content.GetMeta()?.GetCodeActionTitle();
        
        if (actionTitle != null)
        {
            // If no action has the named title, the first result is used instead of failing here;
            // the content comparison then catches a wrong pick.
            action = codeActionResults.FirstOrDefault(ca => 
                ca.IsCodeAction && ca.CodeAction?.Title == actionTitle) 
                ?? codeActionResults.First();
        }
        else
        {
            action = codeActionResults.First();
        }
        action.Should().NotBeNull("Code action not found");
        
        // A bare command, or an action without an edit, leaves the text unchanged, so the
        // comparison runs against the input.
        if (action.IsCodeAction && action.CodeAction.Edit != null)
        {
          ApplyEdit(uri, action.CodeAction.Edit);
        }

        string actualContent = _currentDocumentContents[uri];
        string testTempPath = TestDirectoriesUtils.GetCurrentNamespaceTestTempPath();
        Directory.CreateDirectory(testTempPath);
        // Slashes in the case name become underscores, so "RemoveUnnecessaryPass/simple" becomes
        // the single file "RemoveUnnecessaryPass_simple.actual.elrovex.dsl" in the temp directory.
        string actualPath = Path.Combine(testTempPath, testCase.Replace('/', '_') + ".actual.elrovex.dsl");
        // The actual text is saved before the assertion, so a failing case leaves a file to diff.
        await File.WriteAllTextAsync(actualPath, actualContent, TestContext.Current.CancellationToken);

        actualContent.Should().Be(expectedContent,
            $"Code action result doesn't match expected. See {actualPath}");
    }

    private void ApplyEdit(DocumentUri uri, WorkspaceEdit edit)
    {
        // Only the `Changes` map is read; with no entry for this uri the document stays as it was.
        if (edit.Changes?.TryGetValue(uri, out var edits) is not true)
            return;

        string content = _currentDocumentContents[uri];
        var lines = content.Split('\n');
        
        // Edits run from last start position to first, so applying one never shifts the line or
        // character positions of those still waiting.
        foreach (var textEdit in edits.OrderByDescending(e => e.Range.Start.Line).ThenByDescending(e => e.Range.Start.Character).ToList())
        {
            content = ApplyTextEdit(lines, textEdit);
            lines = content.Split('\n');
        }
        
        _currentDocumentContents[uri] = content;
    }

    /// <summary>
    /// Splices one edit into the text split on '\n', using character offsets directly as string
    /// indices. For lines ["a = 1","pass","b"] and range (1,0)-(1,4) with empty NewText, the result
    /// is "a = 1\n" plus nothing plus "\nb", giving "a = 1\n\nb".
    /// </summary>
    private string ApplyTextEdit(string[] lines, TextEdit edit)
    {
        int startLine = edit.Range.Start.Line;
        int startChar = edit.Range.Start.Character;
        int endLine = edit.Range.End.Line;
        int endChar = edit.Range.End.Character;
        // Build new content
        var result = new StringBuilder();
        
        for (int i = 0; i < startLine; i++)
        {
            result.Append(lines[i]).Append('\n');
        }
        
        if (startLine < lines.Length)
        {
            // A start character past the line's end is clamped to the line length.
            result.Append(lines[startLine].AsSpan(0, Math.Min(startChar, lines[startLine].Length)));
        }
        
        result.Append(edit.NewText);
        
        // When the end character is at or past the end of its line, nothing of that line remains
        // after the new text.
        if (endLine < lines.Length && endChar < lines[endLine].Length)
        {
            result.Append(lines[endLine].AsSpan(endChar));
        }
        
        // Each remaining line gets its line break before it, so no extra break is added after the
        // last line. Lines were split on '\n', so '\n' joins them again, whatever the platform.
        for (int i = endLine + 1; i < lines.Length; i++)
        {
            result.Append('\n');
            result.Append(lines[i]);
        }
        
        return result.ToString();
    }
}
