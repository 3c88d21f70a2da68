/*
 * Serves the Arguments kind by asking AnalysisNodeUtils for the names available at NodeToReplace.
 * Each name becomes a Variable item, which overwrites that node when one is set.
 */
using System.Collections.Generic;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using ELROVEX.DSL.LSP.AnalysisUtils;
using System.Linq;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public class ArgumentsCompletionProcessor : ICompletionDescriptorProcessor
{
    public CompletionKind SupportedKind => CompletionKind.Arguments;

    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        return AnalysisNodeUtils.GetAvailableArguments(descriptor.NodeToReplace, descriptor.Code)
            .ToArray()
            .Select(arg => new CompletionItem()
                {
                    Label = arg,
                    Kind = CompletionItemKind.Variable
                }.MakeReplacingIfPossible(descriptor.NodeToReplace))
            .ToList();
    }
}
