/*
 * Produces hover text for names that refer to a grammar or a vulnerability type, judged by which
 * field of an enclosing statement the cursor sits in. The node under the cursor is walked up to a
 * detect_statement or filter_expression, the field it came through picks the kind of
 * documentation, and that field's text is looked up in the resources provider. Any miss yields a
 * null hover.
 */
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Services;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.HoverHandling;

public class SemanticDocumentationProvider(
    IDocumentsStorageService documentsStorageService,
    IResourcesProvider resourcesProvider)
    : IHoverInfoProvider
{
    public ValueTask<Hover?> GetHoverAsync(DocumentUri uri, Position position,
        CancellationToken cancellationToken)
    {
        var documentDescriptor = documentsStorageService.GetDocumentDescriptor(uri);

        var node = documentDescriptor.CstTree.GetNodeByOffset(position, documentDescriptor.Code);
        if (node is null) return ValueTask.FromResult<Hover?>(null);

        // The walk stops with an exception when either the request or the document's own token is
        // cancelled; the linked source is disposed when the method returns.
        using var unitedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
            cancellationToken, documentDescriptor.CancellationToken);

        var descriptor = GetDocumentationName(node, documentDescriptor.Code, unitedCancellationTokenSource.Token);
        if (descriptor == default) return ValueTask.FromResult<Hover?>(null);

        var documentation = descriptor.DocumentationType switch
        {
            DocumentationType.PvoGrammar => resourcesProvider.GetPvoGrammarDocumentation(descriptor.DocumentationName),
            DocumentationType.VulnerabilityType => resourcesProvider.GetVulnerTypesDocumentation(descriptor
                .DocumentationName),
            DocumentationType.GrammarUnionVulnerabilityType => resourcesProvider
                .GetVulnerTypesOrGrammarDocumentation(descriptor.DocumentationName),
            _ => throw new ArgumentOutOfRangeException(nameof(DocumentationType))
        };

        return documentation is null
            ? ValueTask.FromResult<Hover?>(null)
            : ValueTask.FromResult<Hover?>(new Hover
            {
                Contents = new MarkedStringsOrMarkupContent(documentation)
            });
    }

    private static DocumentationDescriptor GetDocumentationName(Node node, string code, CancellationToken cancellationToken)
    {
        // Unnamed nodes such as punctuation and keyword tokens never produce documentation, even
        // inside a recognised field.
        if (!node.IsNamed()) return default;

        // childOnPath is the child through which the walk reached the current node, so comparing
        // it with a field's child tells which field holds the cursor. Example: on an identifier in
        // the pvo_grammar field, the first pass only moves up, and the second meets
        // detect_statement with childOnPath equal to that field's child.
        Node? childOnPath = null;
        do
        {
            cancellationToken.ThrowIfCancellationRequested();
            switch (node.Type())
            {
                // A detect_statement ends the walk either way: reached through any other child it
                // yields default instead of searching further up.
                case "detect_statement":
                    return node.ChildByFieldName("pvo_grammar") == childOnPath
                        ? new DocumentationDescriptor(DocumentationType.PvoGrammar, childOnPath!.GetText(code))
                        : node.ChildByFieldName("vuln_type") == childOnPath
                            ? new DocumentationDescriptor(DocumentationType.VulnerabilityType,
                                childOnPath!.GetText(code))
                            : default;
                // A filter_expression reached through any child other than filterId does not stop
                // the walk; it carries on to the parent.
                case "filter_expression" when node.ChildByFieldName("filterId") == childOnPath:
                    return new DocumentationDescriptor(DocumentationType.GrammarUnionVulnerabilityType,
                        childOnPath!.GetText(code));
            }

            childOnPath = node;
            node = node.Parent();
        } while (node is not null);

        return default;
    }

    private record struct DocumentationDescriptor(
        DocumentationType DocumentationType,
        string DocumentationName);

    private enum DocumentationType
    {
        PvoGrammar,
        VulnerabilityType,
        GrammarUnionVulnerabilityType
    }
}
