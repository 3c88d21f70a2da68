/*
 * Exposes completion over LSP. Each request is passed with its document URI, position and
 * cancellation token to the injected ICompletionProvider, and the items are wrapped in a list.
 */
using MediatR;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using System.Threading;
using System.Threading.Tasks;

namespace ELROVEX.DSL.LSP.Handlers.Completion;

public class DslCompletionHandler : CompletionHandlerBase
{
    private ICompletionProvider _completionProvider;

    public DslCompletionHandler(ICompletionProvider completionProvider)
    {
        _completionProvider = completionProvider;
    }

    /// <summary>
    /// Completion is also triggered automatically after a space, dot or tab. Items are not resolved
    /// later, so each must be complete when returned.
    /// </summary>
    protected override CompletionRegistrationOptions CreateRegistrationOptions(CompletionCapability capability,
        ClientCapabilities clientCapabilities) =>
        new()
        {
            ResolveProvider = false,
            TriggerCharacters = new Container<string>(new[] {" ", ".", "\t"})
        };

    public override Task<CompletionList?> Handle(CompletionParams request, CancellationToken cancellationToken)
    {
        DocumentUri uri = request.TextDocument.Uri;
        var completions = _completionProvider.GetCompletions(uri, request.Position, cancellationToken);
        // Marking the list incomplete makes the client ask again as the user keeps typing instead
        // of filtering this list locally.
        return Task.FromResult(new CompletionList(completions, isIncomplete: true))!;
    }

    /// <summary>
    /// Resolve is not advertised, so this overload is not part of normal use and throws
    /// NotSupportedException.
    /// </summary>
    public override Task<CompletionItem> Handle(CompletionItem request, CancellationToken cancellationToken)
    {
        throw new System.NotSupportedException();
    }
}
