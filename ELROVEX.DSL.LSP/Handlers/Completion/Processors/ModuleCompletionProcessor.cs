/*
 * Offers two module-level completions: a snippet that inserts a namespace header with a name
 * placeholder and an indented body, and the bare namespace keyword. Both replace the current node
 * when one is given.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public class ModuleCompletionProcessor : ICompletionDescriptorProcessor
{
    public CompletionKind SupportedKind => CompletionKind.Module;

    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        // In the snippet, $1 is visited first and $0 is the final cursor stop, preselecting pass.
        return
        [
            CompletionsHelpers.MakeReplacingIfPossible(
                new CompletionItem
                {
                    Label = "add namespace...",
                    InsertText = "namespace ${1:name}:\n    ${0:pass}",
                    InsertTextFormat = InsertTextFormat.Snippet,
                    Kind = CompletionItemKind.Snippet
                },
                descriptor.NodeToReplace
            ),
            CompletionsHelpers.MakeReplacingIfPossible(
                new CompletionItem { Label = "namespace", Kind = CompletionItemKind.Keyword },
                descriptor.NodeToReplace
            )
        ];
    }
}
