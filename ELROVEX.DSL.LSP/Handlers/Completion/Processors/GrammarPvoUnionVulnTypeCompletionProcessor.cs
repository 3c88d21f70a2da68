/*
 * Lists PVO grammars and vulnerability types as plain completion items, filtered by the text of
 * the node being replaced. Both sets are taken from the resources provider at construction. Each
 * request reads the prefix once and keeps items that start with it, or that contain its characters
 * in order, ignoring case. Items are tagged with sort keys so that grammars come before
 * vulnerability types, and a name found in both sets appears twice, once under each detail.
 */
using ELROVEX.DSL.LSP.Checkers.Services;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

/// <summary>
/// Processes completion requests for union of Grammar_PVO and VulnerabilityType contexts
/// </summary>
public class GrammarPvoUnionVulnTypeCompletionProcessor : ICompletionDescriptorProcessor
{
    private readonly HashSet<string> _pvoGrammars;
    private readonly HashSet<string> _vulnerabilityTypes;

    public GrammarPvoUnionVulnTypeCompletionProcessor(IResourcesProvider resourcesProvider)
    {
        _pvoGrammars = resourcesProvider.GetPvoGrammars();
        _vulnerabilityTypes = resourcesProvider.GetVulnerabilityTypes();
    }

    public CompletionKind SupportedKind => CompletionKind.GrammarPvoUnionVulnerabilityType;

    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        var completionItems = new List<CompletionItem>();

        // Extract any existing prefix from the node we're replacing
        var prefix = GetPrefix(descriptor);

        // Add PVO grammars
        foreach (var grammar in _pvoGrammars)
        {
            if (ShouldInclude(grammar, prefix))
            {
                // The 1_ and 2_ SortText prefixes make clients order by group first, then by name
                // within each group.
                completionItems.Add(CompletionsHelpers.MakeReplacingIfPossible(
                    new CompletionItem
                    {
                        Label = grammar,
                        Kind = CompletionItemKind.EnumMember,
                        Detail = "PVO Grammar",
                        SortText = $"1_{grammar}" // Sort PVO grammars first
                    },
                    descriptor.NodeToReplace));
            }
        }

        // Add vulnerability types
        foreach (var vulnType in _vulnerabilityTypes)
        {
            if (ShouldInclude(vulnType, prefix))
            {
                completionItems.Add(CompletionsHelpers.MakeReplacingIfPossible(
                    new CompletionItem
                    {
                        Label = vulnType,
                        Kind = CompletionItemKind.EnumMember,
                        Detail = "Vulnerability Type",
                        SortText = $"2_{vulnType}" // Sort after PVO grammars
                    },
                    descriptor.NodeToReplace));
            }
        }

        return completionItems;
    }

    private string GetPrefix(CompletionDescriptor descriptor)
    {
        // If we're replacing a node that contains partial text, use it as a prefix for filtering
        if (descriptor.NodeToReplace != null && !descriptor.NodeToReplace.IsNull())
        {
            // The node's full text is used as the prefix, wherever the cursor sits inside it.
            return descriptor.NodeToReplace.Text(descriptor.Code);
        }

        // With no node to replace, the prefix is empty and ShouldInclude keeps every item.
        return "";
    }

    private bool ShouldInclude(string item, string prefix)
    {
        if (string.IsNullOrEmpty(prefix))
            return true;

        // Item should start with the prefix or match it fuzzily (case insensitive)
        return item.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ||
               FuzzyMatch(item, prefix);
    }

    /// <summary>
    /// Case-insensitive subsequence match: each pattern character must appear in the item in order,
    /// with gaps allowed. Example: "rf" against "ReadFile" matches R at 0 and F at 4, so it returns
    /// true; "fr" fails because no r follows index 4. Any prefix match is also a subsequence match,
    /// so StartsWith only short-circuits.
    /// </summary>
    private static bool FuzzyMatch(string item, string pattern)
    {
        int itemIndex = 0;
        int patternIndex = 0;

        while (itemIndex < item.Length && patternIndex < pattern.Length)
        {
            if (char.ToUpperInvariant(item[itemIndex]) == char.ToUpperInvariant(pattern[patternIndex]))
            {
                patternIndex++;
            }
            itemIndex++;
        }

        return patternIndex == pattern.Length;
    }
}
