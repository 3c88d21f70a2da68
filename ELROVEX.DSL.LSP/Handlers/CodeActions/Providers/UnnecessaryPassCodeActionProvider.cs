using ELROVEX.DSL.LSP.Handlers.CodeActions.Abstract;
using ELROVEX.DSL.LSP.Handlers.CodeActions.Actions;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.CodeActions.Providers;

/// <summary>
/// Provides code actions for "UnnecessaryPass" diagnostic
/// </summary>
public class UnnecessaryPassCodeActionProvider : ICodeActionProvider
{
    /// <summary>
    /// Applies only when the node at the diagnostic start is an "empty_declaration". For any other
    /// node it offers nothing.
    /// </summary>
    public IEnumerable<ICodeAction> GetCodeActions(Node node, Diagnostic diagnostic, DslDocumentDescriptor document)
    {
        // Only handle pass statements for this diagnostic
        if (node.Type() != "empty_declaration")
            yield break;

        yield return new RemoveUnnecessaryPassAction(document, node);
    }
}
