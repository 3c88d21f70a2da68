/*
 * Serves the DetectArguments kind by working out which argument of a detect statement the cursor
 * is in. Position 1 lists function parameters, position 2 lists vulnerability types and position 3
 * lists PVO grammars; any other position lists nothing. An explicit position in AdditionalData
 * takes precedence over counting commas. In every list, items are filtered by the typed prefix and
 * overwrite NodeToReplace when it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Services;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public class DetectArgumentsCompletionProcessor(IResourcesProvider resourcesProvider) : ICompletionDescriptorProcessor
{
    /// <summary>
    /// Both sets are read once from the resources provider when the processor is built and reused
    /// for every request.
    /// </summary>
    private readonly HashSet<string> _vulnerabilityTypes = resourcesProvider.GetVulnerabilityTypes();
    private readonly HashSet<string> _pvoGrammars = resourcesProvider.GetPvoGrammars();

    public CompletionKind SupportedKind => CompletionKind.DetectArguments;

    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        var argumentPosition = GetArgumentPosition(descriptor);
        
        switch (argumentPosition)
        {
            case 1:
                return GetFunctionParametersCompletions(descriptor);

            case 2:
                return GetVulnerabilityTypesCompletions(descriptor);

            case 3:
                return GetPvoGrammarsCompletions(descriptor);

            default:
                return [];
        }
    }

    private int GetArgumentPosition(CompletionDescriptor descriptor)
    {
        // The stored value must be a boxed int; any other type makes the cast throw.
        if (descriptor.AdditionalData?.TryGetValue("ArgumentPosition", out var argPosition) == true)
        {
            return (int)argPosition;
        }
        
        return AnalyzeArgumentPosition(descriptor.Code, descriptor.NearestNode);
    }

    /// <summary>
    /// Counts commas in the detect statement's text up to the start of the node, then adds one. For
    /// example, text with two commas before the node gives position 3, the grammar list. Without an
    /// enclosing detect_statement, the answer is 1. Math.Min keeps Substring within the text.
    /// </summary>
    private int AnalyzeArgumentPosition(string code, Node node)
    {
        var detectStatement = AnalysisNodeUtils.GetParentOfType(node, "detect_statement");
        if (detectStatement == null)
            return 1;

        var currentOffset = node.StartOffset();
        var detectText = detectStatement.Text(code);
        var relativeOffset = (int)(currentOffset - detectStatement.StartOffset());
        var textBeforeCursor = detectText.Substring(0, Math.Min(relativeOffset, detectText.Length));

        return textBeforeCursor.Count(c => c == ',') + 1;
    }

    private List<CompletionItem> GetFunctionParametersCompletions(CompletionDescriptor descriptor)
    {
        // Unlike ArgumentsCompletionProcessor, this looks up names from the nearest node, not
        // NodeToReplace.
        var availableArgs = AnalysisNodeUtils.GetAvailableArguments(descriptor.NearestNode, descriptor.Code);
        var prefix = GetPrefix(descriptor);        

        return availableArgs
            .Where(arg => ShouldInclude(arg, prefix))
            .Select(arg => new CompletionItem()
            {
                Label = arg,
                Kind = CompletionItemKind.Variable,
                Detail = "Function parameter"
            }.MakeReplacingIfPossible(descriptor.NodeToReplace))
            .ToList();
    }

    private List<CompletionItem> GetVulnerabilityTypesCompletions(CompletionDescriptor descriptor)
    {
        var prefix = GetPrefix(descriptor);

        return _vulnerabilityTypes
            .Where(vulnType => ShouldInclude(vulnType, prefix))
            .Select(vulnType => new CompletionItem()
            {
                Label = vulnType,
                Kind = CompletionItemKind.EnumMember, 
                Detail = "Vulnerability Type"
            }.MakeReplacingIfPossible(descriptor.NodeToReplace))
            .ToList();
    }

    private List<CompletionItem> GetPvoGrammarsCompletions(CompletionDescriptor descriptor)
    {
        var prefix = GetPrefix(descriptor);

        return _pvoGrammars
            .Where(grammar => ShouldInclude(grammar, prefix))
            .Select(grammar => new CompletionItem()
            {
                Label = grammar,
                Kind = CompletionItemKind.EnumMember,
                Detail = "PVO Grammar"
            }.MakeReplacingIfPossible(descriptor.NodeToReplace))
            .ToList();
    }

    /// <summary>
    /// The prefix comes from the node being replaced if there is one, else from an identifier under
    /// the cursor, else it is empty.
    /// </summary>
    private string GetPrefix(CompletionDescriptor descriptor)
    {
        if (descriptor.NodeToReplace != null && !descriptor.NodeToReplace.IsNull())
        {
            return descriptor.NodeToReplace.Text(descriptor.Code);
        }
        
        if (descriptor.NearestNode.Type() == "identifier")
        {
            return descriptor.NearestNode.Text(descriptor.Code);
        }

        return "";
    }

    /// <summary>
    /// An empty prefix keeps everything; otherwise matching is a case-insensitive prefix test, so
    /// "ab" keeps "Abc" but drops "xab".
    /// </summary>
    private bool ShouldInclude(string item, string prefix)
    {
        if (string.IsNullOrEmpty(prefix))
            return true;
            
        return item.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }
}
