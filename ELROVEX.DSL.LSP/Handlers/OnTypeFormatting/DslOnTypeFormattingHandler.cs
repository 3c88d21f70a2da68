/*
 * Registers the newline as the only trigger character. On each request it asks the provider for an
 * indent edit at the cursor, using the client's formatting options.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.OnTypeFormatting;

/// <summary>
/// Formats on Enter only, handing the request to the smart indention provider.
/// </summary>
public class DslOnTypeFormattingHandler(ISmartIndentionProvider smartIndentionProvider)
    : DocumentOnTypeFormattingHandlerBase
{
    protected override DocumentOnTypeFormattingRegistrationOptions CreateRegistrationOptions(
        DocumentOnTypeFormattingCapability capability, ClientCapabilities clientCapabilities) =>
        new() { FirstTriggerCharacter = "\n" };

    public override Task<TextEditContainer?> Handle(DocumentOnTypeFormattingParams request,
        CancellationToken cancellationToken)
    {
        var edit = smartIndentionProvider.GetSmartIndentIfNeeded(request.TextDocument.Uri, request.Position,
            request.Options, cancellationToken);
        // A null edit becomes an empty container, so the client receives an empty edit list
        // instead of a null result.
        return Task.FromResult<TextEditContainer?>(edit is null ? new TextEditContainer() : new TextEditContainer(edit));
    }
}
