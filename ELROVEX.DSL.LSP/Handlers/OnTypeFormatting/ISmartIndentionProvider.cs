using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.OnTypeFormatting;

/// <summary>
/// Represents interface of smart indention provider.
/// </summary>
public interface ISmartIndentionProvider
{
    /// <summary>
    /// Gets text edit if smart indention is needed in specified position.
    /// </summary>
    TextEdit GetSmartIndentIfNeeded(
        DocumentUri uri,
        Position position,
        FormattingOptions? options,
        CancellationToken cancellationToken);
}
