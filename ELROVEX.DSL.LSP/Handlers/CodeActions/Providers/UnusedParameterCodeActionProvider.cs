/*
 * Offers two rename fixes for an identifier flagged as an unused parameter: prefix its current
 * text with an underscore, or replace it with a lone underscore. Any other node type yields
 * nothing.
 */
using ELROVEX.DSL.LSP.Handlers.CodeActions.Abstract;
using ELROVEX.DSL.LSP.Handlers.CodeActions.Actions;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.CodeActions.Providers;

/// <summary>
/// Provides code actions for "UnusedParameter" diagnostic
/// </summary>
public class UnusedParameterCodeActionProvider : ICodeActionProvider
{
    public IEnumerable<ICodeAction> GetCodeActions(Node node, Diagnostic diagnostic, DslDocumentDescriptor document)
    {
        // Only handle parameter names for this diagnostic
        if (node.Type() != "identifier")
            yield break;

        var paramName = node.Text(document.Code);

        // For a parameter named count, this yields _count.
        yield return new RenameParameterAction(document, node, "_" + paramName);

        yield return new RenameParameterAction(document, node, "_");
    }
}
