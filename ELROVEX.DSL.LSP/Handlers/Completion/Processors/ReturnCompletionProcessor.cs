/*
 * Suggests what may follow a return statement: a fixed Taint constant, plus each parameter of the
 * enclosing function as a name and as a filter(...) snippet. Parameters are checked against the
 * function's return type only when type-check warnings are enabled in the server settings. Sort
 * keys place Taint first, then the plain names, then the filter snippets.
 */
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Services;
using ELROVEX.DSL.LSP.Services.Settings;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public class ReturnCompletionProcessor(IResourcesProvider resourcesProvider, IServerSettingsService settingsService) : ICompletionDescriptorProcessor
{
    /// <summary>
    /// Grammar and vulnerability-type names are joined once into one comma list for the filter
    /// snippet's choice placeholder; names found in both sets are kept twice.
    /// </summary>
    private readonly string _pvoGrammarsAndVulnTypes = string.Join(",", 
        resourcesProvider.GetPvoGrammars().Concat(resourcesProvider.GetVulnerabilityTypes()));
    private IServerSettingsService _settingsService = settingsService;

    public CompletionKind SupportedKind => CompletionKind.ReturnStatement;

    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        var completionItems = new List<CompletionItem>
        {
            CompletionsHelpers.MakeReplacingIfPossible(
                new CompletionItem
                {
                    Label = "Taint",
                    Kind = CompletionItemKind.Constant,
                    Detail = "Return tainted value",
                    SortText = "0_Taint"
                },
                descriptor.NodeToReplace)
        };

        // Get function info for function parameters and return type
        var functionInfo = AnalysisNodeUtils.GetFunctionInfo(descriptor.NearestNode, descriptor.Code);

        // When no function info is found, only the Taint item is returned.
        if (functionInfo != null)
        {
            var settings = _settingsService.Settings.Diagnostics;
            foreach (var param in functionInfo.Parameters)
            {
                // With the setting off, every parameter is offered; with it on, a parameter is
                // offered only if IsTypeCompatible accepts its type against the return type.
                bool isTypeValid = !settings.EnableTypeChecksWarning
                    || AnalysisNodeUtils.IsTypeCompatible(param.Type, functionInfo.ReturnType);

                if (isTypeValid)
                {
                    completionItems.Add(
                        CompletionsHelpers.MakeReplacingIfPossible(
                            new CompletionItem
                            {
                                Label = param.Name,
                                Kind = CompletionItemKind.Variable,
                                Detail = param.Type != null ? param.Type + " parameter" : "Function parameter",
                                SortText = "1_" + param.Name
                            },
                            descriptor.NodeToReplace)
                    );

                    // For parameter x this inserts x.filter(...) with the choice list. FilterText
                    // holds the name and the word filter, so the client can match the item by
                    // either word.
                    completionItems.Add(
                        CompletionsHelpers.MakeReplacingIfPossible(
                            new CompletionItem
                            {
                                Label = param.Name + ".filter(...)",
                                InsertText = $"{param.Name}.filter(${{1|{_pvoGrammarsAndVulnTypes}|}})",
                                InsertTextFormat = InsertTextFormat.Snippet,
                                Kind = CompletionItemKind.Snippet,
                                Detail = "Apply filter to " + param.Name,
                                FilterText = $"{param.Name} filter",
                                SortText = "2_" + param.Name + "_filter"
                            },
                            descriptor.NodeToReplace)
                    );
                }
            }
        }

        return completionItems;
    }
}
