/*
 * Offers completions inside a function body: the pass, Detect and return keywords every time, plus
 * a Detect(...) snippet when arguments are available at the cursor. The snippet has three choice
 * lists: argument names found from the cursor node and code, and vulnerability types and Pvo
 * grammars read from the resources provider once, at construction.
 */
using System.Collections.Generic;
using System.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Services;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public class FunctionBodyCompletionProcessor(IResourcesProvider resourcesProvider) : ICompletionDescriptorProcessor
{
    /// <summary>
    /// Built once per processor: later changes to the resource lists are not seen by this instance.
    /// </summary>
    private readonly string _vulnerTypesAsSnippetOptions =
        string.Join(
            ",", resourcesProvider.GetVulnerabilityTypes());
    /// <summary>
    /// Uses the same comma-joined form as the line above and fills the snippet's third choice list.
    /// </summary>
    private readonly string _pvoGrammarsAsSnippetOptions =
        string.Join(
            ",", resourcesProvider.GetPvoGrammars());
    
    public CompletionKind SupportedKind => CompletionKind.FunctionBody;

    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        // Materialised once because the list is both counted and joined below.
        var availableArguments = AnalysisNodeUtils.GetAvailableArguments(descriptor.NearestNode, descriptor.Code).ToList();
        var completionItems= new List<CompletionItem>()
        {
            new CompletionItem()
            {
                Label = "pass",
                Kind = CompletionItemKind.Keyword
            }.MakeReplacingIfPossible(descriptor.NodeToReplace),
            new CompletionItem()
            {
                Label = "Detect",
                Kind = CompletionItemKind.Keyword
            }.MakeReplacingIfPossible(descriptor.NodeToReplace),
            new CompletionItem()
            {
                Label = "return",
                Kind = CompletionItemKind.Keyword
            }.MakeReplacingIfPossible(descriptor.NodeToReplace)
        };
        // The Detect snippet needs at least one argument for its first choice list, so it is
        // omitted when there are none.
        if (availableArguments.Count > 0)
        {
            // For arguments a and b this gives "a,b", so the first placeholder becomes ${1|a,b|},
            // a choice list shown at the first tab stop. The doubled braces in the interpolated
            // string produce literal braces.
            var argsString = string.Join(",", availableArguments);
            completionItems.Add(
                new CompletionItem()
                {
                    Label = "add Detect(...)...",
                    InsertText = $"Detect(${{1|{argsString}|}}, ${{2|{_vulnerTypesAsSnippetOptions}|}}, ${{3|{_pvoGrammarsAsSnippetOptions}|}})",
                    InsertTextMode = InsertTextMode.AdjustIndentation, 
                    InsertTextFormat = InsertTextFormat.Snippet,
                    Kind = CompletionItemKind.Snippet
                }.MakeReplacingIfPossible(descriptor.NodeToReplace));
        }

        return completionItems;
    }
}
