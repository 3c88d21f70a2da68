/*
 * Provides an extension that turns a completion's plain insertion into an edit that overwrites a
 * given node's text.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace ELROVEX.DSL.LSP.Handlers.Completion;

public static class CompletionsHelpers
{
    /// <summary>
    /// A null node returns the item unchanged. Otherwise the text to insert is moved into an
    /// InsertReplaceEdit. Its insert and replace ranges both cover the node, so accepting the item
    /// overwrites the partly typed word instead of appending to it. The `with` expression leaves
    /// the original item untouched.
    /// </summary>
    public static CompletionItem MakeReplacingIfPossible(this CompletionItem completionItem, Node node)
    {
        if (node == null)
        {
            return completionItem;
        }
        
        // Label is the fallback because the client inserts the label when InsertText is absent.
        var prevInsertText = completionItem.InsertText ?? completionItem.Label;
        var rangeToReplace = node.ToRange();

        return completionItem with
        {
            InsertText = null,
            TextEdit = new TextEditOrInsertReplaceEdit(new InsertReplaceEdit()
            {
                Insert = rangeToReplace,
                Replace = rangeToReplace,
                NewText = prevInsertText
            })
        };
    }

}
