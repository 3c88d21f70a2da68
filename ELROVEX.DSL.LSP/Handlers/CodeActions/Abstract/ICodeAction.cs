using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.CodeActions.Abstract;

/// <summary>
/// Represents the interface of the code action.
/// Code action usually represents a quick fix or a refactoring.
/// </summary>
public interface ICodeAction
{
    /// <summary>
    /// Gets the title that will be displayed in the editor.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets the kind of the code action.
    /// </summary>
    string Kind { get; }

    /// <summary>
    /// Gets the workspace edit that will be applied to the document.
    /// </summary>
    /// <returns>
    /// Workspace edit
    /// </returns>
    WorkspaceEdit GetEdit();
}
