using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.Completion;

/// <summary>
/// Positions follow LSP: zero-based line and zero-based character offset.
/// </summary>
public interface ICompletionProvider
{
    /// <summary>
    /// Provide completion list in specified cursor position
    /// </summary>
    List<CompletionItem> GetCompletions(DocumentUri uri, Position position, CancellationToken cancellationToken);
}
