/*
 * Handles go-to-definition for function parameters in both directions: from a use it jumps to the
 * parameter's declaration, and from the declaration itself it returns the uses inside the
 * function. The identifier is located by offset with a one-character step left, as for
 * find-references. Identifiers outside a function, names with no matching parameter and
 * declarations with no uses all give null.
 */
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.Navigation;

public class DslGoToDefinitionHandler : DefinitionHandlerBase
{
    private readonly IDocumentsStorageService _documentsStorage;

    public DslGoToDefinitionHandler(IDocumentsStorageService documentsStorage)
    {
        _documentsStorage = documentsStorage;
    }

    public override Task<LocationOrLocationLinks?> Handle(DefinitionParams request, CancellationToken cancellationToken)
    {
        var document = _documentsStorage.GetDocumentDescriptor(request.TextDocument.Uri);
        var position = request.Position;
        var offset = document.PositionToOffset(position);

        var node = FindNodeAtPosition(document.CstTree.RootNode(), offset);
        if (node == null || node.Type() != "identifier")
            return Task.FromResult<LocationOrLocationLinks?>(null);

        var identifierName = node.Text(document.Code);
        // Unlike find-references, no parameter check is made up front; a name that is not a
        // parameter simply finds no definition below.
        var functionNode = node.FindContainingFunction();
        if (functionNode == null)
            return Task.FromResult<LocationOrLocationLinks?>(null);

        // A typed_parameter or untyped_parameter parent marks the identifier as the declaration
        // itself, so the request is answered with the uses instead.
        if (IsParameterDefinition(node))
        {
            // On a parameter's definition, look for all its uses
            var usages = functionNode.FindParameterUsages(identifierName, document.Code);
            // No uses gives null rather than an empty result.
            if (usages.Count == 0)
                return Task.FromResult<LocationOrLocationLinks?>(null);

            // A single use is returned on its own
            if (usages.Count == 1)
            {
                var singleLocation = new Location
                {
                    Uri = request.TextDocument.Uri,
                    Range = usages[0].ToRange()
                };
                return Task.FromResult<LocationOrLocationLinks?>(new LocationOrLocationLinks(singleLocation));
            }

            // Several uses are all returned
            return Task.FromResult<LocationOrLocationLinks?>(new LocationOrLocationLinks(
                usages.Select(n => new LocationOrLocationLink(new Location
                {
                    Uri = request.TextDocument.Uri,
                    Range = n.ToRange()
                }))
            ));
        }

        // On a use of a parameter, look for its definition
        var definition = functionNode.FindParameterDefinition(identifierName, document.Code);
        // A use with no matching parameter declaration ends here with null.
        if (definition == null)
            return Task.FromResult<LocationOrLocationLinks?>(null);

        var location = new Location
        {
            Uri = request.TextDocument.Uri,
            Range = definition.ToRange()
        };
        return Task.FromResult<LocationOrLocationLinks?>(new LocationOrLocationLinks(location));
    }

    protected override DefinitionRegistrationOptions CreateRegistrationOptions(DefinitionCapability capability,
        ClientCapabilities clientCapabilities) => new();

    /// <summary>
    /// Returns the fallback node whatever its type, and nothing is retried at offset 0; the caller
    /// filters out anything but an identifier.
    /// </summary>
    private static Node? FindNodeAtPosition(Node root, uint offset)
    {
        // First try the node at the exact position
        var node = root.DescendantForOffsetRange(offset, offset);
        if (node != null && node.Type() == "identifier") return node;

        // If none is found there, try the node just left of the cursor
        if (offset > 0)
            node = root.DescendantForOffsetRange(offset - 1, offset - 1);

        return node;
    }

    /// <summary>
    /// Only the direct parent is examined; an identifier nested deeper inside a parameter does not
    /// count as its declaration.
    /// </summary>
    private static bool IsParameterDefinition(Node node)
    {
        var parent = node.Parent();
        return parent != null &&
               (parent.Type() == "typed_parameter" || parent.Type() == "untyped_parameter");
    }
}
