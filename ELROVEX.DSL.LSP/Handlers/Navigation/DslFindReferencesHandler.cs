/*
 * Answers find-references only for function parameters: the identifier under the cursor must be a
 * parameter of its containing function, and the result lists that parameter's uses within the
 * function, with its definition first when the client asks for declarations. The position is
 * turned into an offset in the stored code and resolved in its syntax tree; any other identifier,
 * or a non-identifier, gives null.
 */
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.Navigation;

public class DslFindReferencesHandler : ReferencesHandlerBase
{
    private readonly IDocumentsStorageService _documentsStorage;

    public DslFindReferencesHandler(IDocumentsStorageService documentsStorage)
    {
        _documentsStorage = documentsStorage;
    }

    public override Task<LocationContainer?> Handle(ReferenceParams request, CancellationToken cancellationToken)
    {
        var document = _documentsStorage.GetDocumentDescriptor(request.TextDocument.Uri);
        var position = request.Position;
        var offset = document.PositionToOffset(position);

        var node = FindNodeAtPosition(document.CstTree.RootNode(), offset);
        if (node == null || node.Type() != "identifier")
            return Task.FromResult<LocationContainer?>(null);

        var identifierName = node.Text(document.Code);
        var functionNode = node.FindContainingFunction();
        // Identifiers outside a function, or not found among its parameters, get null rather than
        // an empty list.
        if (functionNode == null || !IsParameter(functionNode, identifierName, document.Code))
            return Task.FromResult<LocationContainer?>(null);

        var locations = new List<Location>();

        // The definition is added before the uses, so it comes first in the reply.
        if (request.Context.IncludeDeclaration)
        {
            var definition = functionNode.FindParameterDefinition(identifierName, document.Code);
            if (definition != null)
                locations.Add(new Location
                {
                    Uri = request.TextDocument.Uri,
                    Range = definition.ToRange()
                });
        }

        var usages = functionNode.FindParameterUsages(identifierName, document.Code);
        locations.AddRange(usages.Select(n => new Location
        {
            Uri = request.TextDocument.Uri,
            Range = n.ToRange()
        }));

        // An empty list still produces a container, unlike the null returns above.
        return Task.FromResult<LocationContainer?>(new LocationContainer(locations));
    }

    protected override ReferenceRegistrationOptions CreateRegistrationOptions(ReferenceCapability capability,
        ClientCapabilities clientCapabilities) => new();

    /// <summary>
    /// A cursor just past an identifier's last character has an offset equal to the identifier's
    /// end, so the lookup at offset - 1 lands inside it. The fallback result is returned whatever
    /// its type; the caller rejects non-identifiers.
    /// </summary>
    private static Node? FindNodeAtPosition(Node root, uint offset)
    {
        var node = root.DescendantForOffsetRange(offset, offset);
        // Anything but an identifier at the offset (the root, or the block whose line break
        // follows the identifier) is a miss, so the left-neighbour lookup is tried instead.
        if (node != null && node.Type() == "identifier") return node;

        if (offset > 0)
            node = root.DescendantForOffsetRange(offset - 1, offset - 1);

        return node;
    }

    private bool IsParameter(Node functionNode, string identifierName, string code)
    {
        // Check that this is a parameter of the function
        var parameters = functionNode.ChildByFieldName("parameters");
        // A function without a parameters field can have no parameter to match.
        if (!parameters.IsPresent()) return false;

        // Look for the parameter's definition
        var parameterDefinition = functionNode.FindParameterDefinition(identifierName, code);
        return parameterDefinition != null;
    }
}
