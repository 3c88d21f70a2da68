/*
 * Builds the completion list offered inside a namespace body. Keyword items go through
 * CompletionsHelpers.MakeReplacingIfPossible with the descriptor's NodeToReplace, while the
 * snippet items are always plain inserts that never replace a node. The processor keeps no state
 * between calls.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

/// <summary>
/// Completions inside a namespace body: keywords that replace the current node, plus snippets.
/// </summary>
public class NamespaceCompletionProcessor : ICompletionDescriptorProcessor
{
    public CompletionKind SupportedKind => CompletionKind.Namespace;

    /// <summary>
    /// Reads only NodeToReplace and returns a new list of seven items on every call: three
    /// keywords, then four snippets, in fixed order.
    /// </summary>
    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        // Snippets use LSP tab stops: ${1:Name} is visited first and ${0:pass} marks the final
        // cursor spot, with the body indented four spaces. The def snippets set FilterText to, for
        // example, "def add function...", so typing "def" also matches them, while the class
        // snippets filter on their label alone.
        return
        [
            CompletionsHelpers.MakeReplacingIfPossible(
                new CompletionItem { Label = "pass", Kind = CompletionItemKind.Keyword },
                descriptor.NodeToReplace
            ),
            CompletionsHelpers.MakeReplacingIfPossible(
                new CompletionItem { Label = "class", Kind = CompletionItemKind.Keyword },
                descriptor.NodeToReplace
            ),
            CompletionsHelpers.MakeReplacingIfPossible(
                new CompletionItem { Label = "def", Kind = CompletionItemKind.Keyword },
                descriptor.NodeToReplace
            ),
            new CompletionItem
            {
                InsertTextFormat = InsertTextFormat.Snippet,
                Label = "add class...",
                InsertText = "class ${1:Name}:\n    ${0:pass}",
                Kind = CompletionItemKind.Snippet
            },
            new CompletionItem
            {
                InsertTextFormat = InsertTextFormat.Snippet,
                Label = "add class with base classes...",
                InsertText = "class ${1:Name}(${2:<base-classes>}):\n    ${0:pass}",
                Kind = CompletionItemKind.Snippet
            },
            new CompletionItem
            {
                InsertTextFormat = InsertTextFormat.Snippet,
                Label = "add function...",
                InsertText = "def ${1:Name}(${2:<arguments>}):\n    ${0:pass}",
                Kind = CompletionItemKind.Snippet,
                FilterText = string.Join(" ", "def", "add function...")
            },
            new CompletionItem
            {
                InsertTextFormat = InsertTextFormat.Snippet,
                Label = "add function with return type...",
                InsertText = "def ${1:Type} ${2:Name}(${3:<arguments>}):\n    ${0:pass}",
                Kind = CompletionItemKind.Snippet,
                FilterText = string.Join(" ", "def", "add function with return type...")
            }
        ];
    }
}
