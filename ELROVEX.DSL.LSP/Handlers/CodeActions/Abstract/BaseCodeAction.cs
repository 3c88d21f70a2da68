using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.CodeActions.Abstract;

/// <summary>
/// Base class for code actions that provides common functionality
/// </summary>
public abstract class BaseCodeAction : ICodeAction
{
    protected DslDocumentDescriptor Document { get; }

    protected BaseCodeAction(DslDocumentDescriptor document)
    {
        Document = document;
    }

    public abstract string Title { get; }
    /// <summary>
    /// QuickFix unless a subclass overrides it.
    /// </summary>
    public virtual string Kind => CodeActionKind.QuickFix;
    public abstract WorkspaceEdit GetEdit();
}
