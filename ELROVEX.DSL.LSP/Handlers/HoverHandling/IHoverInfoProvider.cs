/*
 * Produces optional hover content for a document position, asynchronously through a ValueTask that
 * can be cancelled.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.HoverHandling;

public interface IHoverInfoProvider
{
    ValueTask<Hover?> GetHoverAsync(
        DocumentUri uri,
        Position position,
        CancellationToken cancellationToken);
}
