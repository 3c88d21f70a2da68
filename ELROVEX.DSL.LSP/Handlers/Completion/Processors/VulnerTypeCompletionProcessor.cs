/*
 * Offers one snippet completion whose placeholder is a choice list of the vulnerability types. It
 * sets no Kind, unlike the grammar snippet, and replaces the current node when one is given.
 */
using ELROVEX.DSL.LSP.Checkers.Services;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public class VulnerTypeCompletionProcessor(IResourcesProvider resourcesProvider) : ICompletionDescriptorProcessor
{

    /// <summary>
    /// Joined once when the processor is created, using the comma separator that snippet choice
    /// syntax expects.
    /// </summary>
    private readonly string _vulnerTypesAsSnippetOptions = string.Join(",", resourcesProvider.GetVulnerabilityTypes());

    public CompletionKind SupportedKind => CompletionKind.VulnerabilityType;

    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        return
        [
            CompletionsHelpers.MakeReplacingIfPossible(
                new CompletionItem
                {
                    Label = "add vulnerability type...",
                    InsertTextFormat = InsertTextFormat.Snippet,
                    InsertText = $"${{1|{_vulnerTypesAsSnippetOptions}|}}"
                },
                descriptor.NodeToReplace
            )
        ];
    }
}
