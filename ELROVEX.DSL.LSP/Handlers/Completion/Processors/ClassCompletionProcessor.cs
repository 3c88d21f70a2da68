/*
 * Returns the same four completions for a cursor inside a class body, without looking at the code
 * or the cursor position: two function-definition snippets, one with and one without a return
 * type, and the pass and def keywords. Every item goes through MakeReplacingIfPossible with the
 * descriptor's NodeToReplace.
 */
using System.Collections.Generic;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public class ClassCompletionProcessor : ICompletionDescriptorProcessor
{
    /// <summary>
    /// The provider chooses this kind only when the cursor is inside a class_declaration's
    /// declarations_block.
    /// </summary>
    public CompletionKind SupportedKind => CompletionKind.Class;

    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        // The list is rebuilt on each call.
        return new()
        {
            new CompletionItem
            {
                // Snippet tab stops: $1 and $2 are visited in order, and $0 is the final cursor at
                // the body.
                Label = "add function...",
                InsertTextFormat = InsertTextFormat.Snippet,
                InsertText = "def ${1:Name}(${2:<arguments>}):\n    ${0:pass}",
                Kind = CompletionItemKind.Snippet,
                FilterText = string.Join(" ", ["def", "add function..."])
            }.MakeReplacingIfPossible(descriptor.NodeToReplace),
            new CompletionItem
            {
                Label = "add function with return type...",
                InsertTextFormat = InsertTextFormat.Snippet,
                InsertText = "def ${1:Type} ${2:Name}(${3:<arguments>}):\n    ${0:pass}",
                Kind = CompletionItemKind.Snippet,
                FilterText = string.Join(" ", ["def", "add function..."])
            }.MakeReplacingIfPossible(descriptor.NodeToReplace),
            new CompletionItem()
            {
                Kind = CompletionItemKind.Keyword,
                Label = "pass",

            }.MakeReplacingIfPossible(descriptor.NodeToReplace),
            new CompletionItem()
            {
                Kind = CompletionItemKind.Keyword,
                Label = "def"
            }.MakeReplacingIfPossible(descriptor.NodeToReplace),
        };
    }
}
