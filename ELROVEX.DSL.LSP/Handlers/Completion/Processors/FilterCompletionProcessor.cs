/*
 * Serves the Filter kind with at most one item, a "filter(...)" snippet. The item is offered when
 * nothing is typed or when the typed text, ignoring case, begins "filter".
 */
using System;
using System.Collections.Generic;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public class FilterCompletionProcessor : ICompletionDescriptorProcessor
{
    public CompletionKind SupportedKind => CompletionKind.Filter;

    public List<CompletionItem> Process(CompletionDescriptor descriptor)
    {
        var completions = new List<CompletionItem>();

        var prefix = GetPrefix(descriptor);
        // "Fil" keeps the item, but "fx" or "filters" drops it, because the typed text must be a
        // prefix of "filter".
        if (string.IsNullOrEmpty(prefix) || "filter".StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            completions.Add(new CompletionItem()
            {
                Label = "filter",
                Kind = CompletionItemKind.Method, 
                Detail = "Apply filter to the value",
                InsertText = "filter($0)",
                InsertTextFormat = InsertTextFormat.Snippet,
                SortText = "0_filter"
            }.MakeReplacingIfPossible(descriptor.NodeToReplace));
        }

        return completions;
    }

    /// <summary>
    /// Unlike DetectArgumentsCompletionProcessor, this uses only NodeToReplace and does not fall
    /// back to an identifier at the cursor.
    /// </summary>
    private string GetPrefix(CompletionDescriptor descriptor)
    {
        if (descriptor.NodeToReplace != null && !descriptor.NodeToReplace.IsNull())
        {
            return descriptor.NodeToReplace.Text(descriptor.Code);
        }
        return "";
    }
}
