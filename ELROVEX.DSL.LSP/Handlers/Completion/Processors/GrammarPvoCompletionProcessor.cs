/*
 * Offers one snippet completion whose single placeholder is a choice list of the PVO grammar
 * names. It replaces the current node when one is given.
 */
using ELROVEX.DSL.LSP.Checkers.Services;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public class GrammarPvoCompletionProcessor(IResourcesProvider resourcesProvider) : ICompletionDescriptorProcessor
{
    /// <summary>
    /// Joined once per instance into snippet choice syntax; for example, grammars A and B give
    /// ${1|A,B|}.
    /// </summary>
    private readonly string _pvoGrammarsAsSnippetOptions = string.Join(",", resourcesProvider.GetPvoGrammars());

    public CompletionKind SupportedKind => CompletionKind.GrammarPvo;

    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        return
        [
            CompletionsHelpers.MakeReplacingIfPossible(
                new CompletionItem
                {
                    Label = "add PVO grammar...",
                    InsertText = $"${{1|{_pvoGrammarsAsSnippetOptions}|}}",
                    InsertTextFormat = InsertTextFormat.Snippet,
                    Kind = CompletionItemKind.Snippet
                },
                descriptor.NodeToReplace
            )
        ];
    }
}
