/*
 * Produces hover text for language keywords and constructs: from the node under the cursor it
 * climbs to the nearest ancestor whose type is in a fixed table and shows the resource
 * documentation named there. Nodes with no such ancestor, or names without a resource, give a null
 * hover.
 */
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Services;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.HoverHandling;

public class SyntaxDocumentationProvider(
    IDocumentsStorageService documentsStorageService,
    IResourcesProvider resourcesProvider)
    : IHoverInfoProvider
{
    /// <summary>
    /// Fixed map from a syntax node type to the name of its documentation in the resources
    /// </summary>
    private static readonly Dictionary<string, string> KeywordsToDocumentationName = new()
    {
        { "return", "Return" },
        { "def", "Function" },
        { "class", "Class" },
        { "namespace", "Namespace" },
        { "Detect", "Detect" },
        { "filter", "Filter" },
        { "empty_declaration", "Pass" },
        { "taint_expression", "Taint" }
    };

    public ValueTask<Hover?> GetHoverAsync(DocumentUri uri, Position position, CancellationToken cancellationToken)
    {
        var documentDescriptor = documentsStorageService.GetDocumentDescriptor(uri);

        var node = documentDescriptor.CstTree.GetNodeByOffset(position, documentDescriptor.Code);
        if (node is null) return ValueTask.FromResult<Hover?>(null);

        // The walk checks only the request's cancellation token.
        var documentation = GetDocumentationName(node, cancellationToken);
        if (documentation is null) return ValueTask.FromResult<Hover?>(null);

        var documentationValue = resourcesProvider.GetSyntaxDocumentation(documentation);
        if (documentationValue is null) return ValueTask.FromResult<Hover?>(null);

        return ValueTask.FromResult<Hover?>(new Hover
        {
            Contents = new MarkedStringsOrMarkupContent(
                documentationValue
                )
        });
    }

    /// <summary>
    /// Walks up the tree from the node towards the root
    /// </summary>
    /// <param name="node">The syntax tree node to start from</param>
    private static string? GetDocumentationName(Node node, CancellationToken cancellationToken)
    {
        // The starting node is tested too, so a cursor on a keyword token such as def matches
        // directly. Otherwise the nearest match wins: inside a taint_expression within a def, the
        // result is Taint, not Function.
        do
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (KeywordsToDocumentationName.TryGetValue(node.Type(), out var documentation))
            {
                return documentation;
            }

            node = node.Parent();
        } while (node is not null);

        // Reached only when the root was passed without a match.
        return null;
    }
}
