using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.CodeActions.Abstract;

/// <summary>
/// Represents the interface of the code action provider.
/// Code action provider provides a list of code action
/// that can be applied to a document.
/// </summary>
public interface ICodeActionProvider
{
    /// <summary>
    /// Gets the code actions for the node
    /// </summary>
    /// <param name="node"></param>
    /// <param name="document"></param>
    /// <returns>List of code actions</returns>
    IEnumerable<ICodeAction> GetCodeActions(Node node, Diagnostic diagnostic, DslDocumentDescriptor document);
}
