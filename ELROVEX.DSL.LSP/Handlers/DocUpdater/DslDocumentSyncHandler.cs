/*
 * Keeps the document store in step with the editor: opening or changing a document stores its text
 * and version under its URI, closing it drops the entry, and saving does nothing. Registration
 * asks for full-text sync and no save notifications, which is what lets the change handler take
 * the whole text from a single change entry.
 */
using ELROVEX.DSL.LSP.Workspace;
using MediatR;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;

namespace ELROVEX.DSL.LSP.Handlers.DocUpdater;

public class DslDocumentSyncHandler : TextDocumentSyncHandlerBase
{
    private readonly IDocumentsStorageService _documentsStorageService;

    public DslDocumentSyncHandler(IDocumentsStorageService documentsStorageService)
    {
        _documentsStorageService = documentsStorageService;
    }

    /// <summary>
    /// Tags every document this handler tracks with the language id "dsl".
    /// </summary>
    public override TextDocumentAttributes GetTextDocumentAttributes(DocumentUri uri) => new(uri, "dsl");

    public override Task<Unit> Handle(DidOpenTextDocumentParams request,
        CancellationToken cancellationToken)
    {
        _documentsStorageService.UpdateDoc(request.TextDocument.Uri, request.TextDocument.Text, request.TextDocument.Version);
        return Unit.Task;
    }

    public override Task<Unit> Handle(DidChangeTextDocumentParams request,
        CancellationToken cancellationToken)
    {
        // With full sync each change event carries the entire new text, so the first entry is the
        // whole document rather than an edited range.
        _documentsStorageService.UpdateDoc(request.TextDocument.Uri, request.ContentChanges.First().Text,
            request.TextDocument.Version);
        return Unit.Task;
    }

    public override Task<Unit> Handle(DidSaveTextDocumentParams request,
        CancellationToken cancellationToken) => Unit.Task;

    public override Task<Unit> Handle(DidCloseTextDocumentParams request,
        CancellationToken cancellationToken)
    {
        _documentsStorageService.ForgetDoc(request.TextDocument.Uri);
        return Unit.Task;
    }

    protected override TextDocumentSyncRegistrationOptions CreateRegistrationOptions(
        TextSynchronizationCapability capability, ClientCapabilities clientCapabilities) =>
        new()
        {
            Change = TextDocumentSyncKind.Full,
            Save = false
        };
}
