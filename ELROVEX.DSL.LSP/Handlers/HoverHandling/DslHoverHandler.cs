/*
 * Answers hover requests by asking two documentation providers in turn, syntax first and semantic
 * second, and returning the first non-null hover, or null when neither has one.
 */
using ELROVEX.DSL.LSP.Checkers.Services;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.HoverHandling;

public class DslHoverHandler : HoverHandlerBase
{
    private readonly List<IHoverInfoProvider> _providers;

    public DslHoverHandler(IDocumentsStorageService documentsStorageService, IResourcesProvider resourcesProvider)
    {
        // Order matters: the syntax provider is asked first, so where both could answer, its
        // keyword documentation wins.
        _providers = new List<IHoverInfoProvider>(capacity: 2)
        {
            new SyntaxDocumentationProvider(documentsStorageService, resourcesProvider),
            new SemanticDocumentationProvider(documentsStorageService, resourcesProvider)
        };
    }

    protected override HoverRegistrationOptions CreateRegistrationOptions(HoverCapability capability,
        ClientCapabilities clientCapabilities) => new();

    public override async Task<Hover> Handle(HoverParams request, CancellationToken cancellationToken)
    {
        // The async sequence is lazy, so once the syntax provider returns a hover the semantic one
        // is never called.
        return await _providers.ToAsyncEnumerable()
            .SelectAwaitWithCancellation((provider, ct)
                => provider.GetHoverAsync(request.TextDocument.Uri, request.Position, ct))
            .FirstOrDefaultAsync(static val => val is not null, cancellationToken);
    }
}
