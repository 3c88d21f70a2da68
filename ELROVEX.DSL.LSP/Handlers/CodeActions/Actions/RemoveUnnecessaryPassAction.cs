/*
 * Builds a quick-fix edit that deletes the whole source line or lines holding a given syntax node,
 * not only the node's own span. The node's start and end offsets are widened outward to line
 * boundaries in the document text. They are then turned into positions for a single empty-text
 * replacement on the document's URI.
 */
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Handlers.CodeActions.Abstract;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace ELROVEX.DSL.LSP.Handlers.CodeActions.Actions;

/// <summary>
/// Code action to remove unnecessary pass statements
/// </summary>
public class RemoveUnnecessaryPassAction : BaseCodeAction
{
    /// <summary>
    /// Only this node's offsets are read; if it spans several lines, every line from its first to
    /// its last is removed.
    /// </summary>
    private readonly Node _passNode;

    public RemoveUnnecessaryPassAction(DslDocumentDescriptor document, Node passNode)
        : base(document)
    {
        _passNode = passNode;
    }

    public override string Title => "Remove unnecessary 'pass'";

    public override WorkspaceEdit GetEdit()
    {
        var code = Document.Code;
        // Example: for code "a\n    pass\nb" with the node at 6..10, start moves back to 2 just
        // after the first newline, and end stops at 10 on the newline. The final step then moves
        // end to 11, so "    pass\n" is removed with its indentation.
        var startOffset = _passNode.StartOffset();
        var endOffset = _passNode.EndOffset();

        // Find the start of the line (go back to beginning of line)
        while (startOffset > 0 && code[(int)startOffset - 1] != '\n')
        {
            startOffset--;
        }

        // Find the end of the line including newline character
        while (endOffset < code.Length && code[(int)endOffset] != '\n')
        {
            endOffset++;
        }

        // Include the newline character if present
        if (endOffset < code.Length && code[(int)endOffset] == '\n')
        {
            // On a last line with no trailing newline, endOffset stays at code.Length, so the line
            // is emptied but the newline before it remains.
            endOffset++;
        }

        return new WorkspaceEdit
        {
            Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
            {
                [Document.Uri] = new[]
                {
                    new TextEdit
                    {
                        Range = new Range
                        {
                            Start = DocumentDescriptorUtils.OffsetToPosition(Document, startOffset),
                            End = DocumentDescriptorUtils.OffsetToPosition(Document, endOffset)
                        },
                        NewText = ""
                    }
                }
            }
        };
    }
}
