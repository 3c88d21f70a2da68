/*
 * Answers code-action requests by turning each diagnostic that carries a string code into actions.
 * For each such diagnostic it finds the smallest syntax node at the diagnostic's start and asks
 * every provider registered under that code for actions. Each action's title, kind and computed
 * edit are wrapped into a CodeAction tied back to that diagnostic. Edits are computed eagerly, so
 * the resolve handler just echoes the action it receives.
 */
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.CodeActions;

public class DslCodeActionHandler : CodeActionHandlerBase
{
    private readonly IDocumentsStorageService _documentsStorage;
    private readonly CodeActionProviderRegistry _providerRegistry;

    public DslCodeActionHandler(
        IDocumentsStorageService documentsStorage,
        CodeActionProviderRegistry providerRegistry)
    {
        _documentsStorage = documentsStorage;
        _providerRegistry = providerRegistry;
    }

    public override Task<CommandOrCodeActionContainer?> Handle(
        CodeActionParams request,
        CancellationToken cancellationToken)
    {
        var document = _documentsStorage.GetDocumentDescriptor(request.TextDocument.Uri);
        var codeActions = new List<CommandOrCodeAction>();

        // Process each diagnostic in the request
        foreach (var diagnostic in request.Context.Diagnostics)
        {
            // Extract diagnostic code
            if (diagnostic.Code?.IsString == true)
            {
                // Diagnostics with numeric or missing codes are skipped, because the registry is
                // keyed by strings.
                var diagnosticCode = diagnostic.Code.Value.String;

                // Get syntax node at diagnostic range for context
                var node = FindNodeAtPosition(document, diagnostic.Range.Start);

                // Get providers for this diagnostic code and collect their actions
                var providers = _providerRegistry.GetProviders(diagnosticCode);
                // A code with no registered provider yields an empty sequence and adds nothing;
                // the node is passed on without a null check.
                foreach (var action in providers.SelectMany(provider => provider.GetCodeActions(node!, diagnostic, document)))
                {
                    codeActions.Add(new CommandOrCodeAction(new CodeAction
                    {
                        Title = action.Title,
                        Kind = action.Kind,
                        Edit = action.GetEdit(),
                        Diagnostics = new Container<Diagnostic>(diagnostic)
                    }));
                }
            }
        }

        return Task.FromResult<CommandOrCodeActionContainer?>(new CommandOrCodeActionContainer(codeActions));
    }

    /// <summary>
    /// Returns the request unchanged, since ResolveProvider is false and edits are already filled
    /// in.
    /// </summary>
    public override Task<CodeAction> Handle(CodeAction request, CancellationToken cancellationToken)
    {
        return Task.FromResult(request);
    }

    protected override CodeActionRegistrationOptions CreateRegistrationOptions(
        CodeActionCapability capability,
        ClientCapabilities clientCapabilities)
    {
        return new CodeActionRegistrationOptions
        {
            ResolveProvider = false,
            CodeActionKinds = new Container<CodeActionKind>(
                CodeActionKind.QuickFix,
                CodeActionKind.Refactor
            )
        };
    }
    /// <summary>
    /// Finds the syntax tree node at the specified position
    /// </summary>
    private TreeSitter.Node? FindNodeAtPosition(DslDocumentDescriptor document, Position position)
    {
        // Only the diagnostic's start is used, so the offset-to-same-offset range picks the
        // deepest node covering that point.
        var offset = DocumentDescriptorUtils.PositionToOffset(document, position);
        var root = document.CstTree.RootNode();

        // Find the smallest node containing the position
        return root.DescendantForOffsetRange(offset, offset);
    }
}
