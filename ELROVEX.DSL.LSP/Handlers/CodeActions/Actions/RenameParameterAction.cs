/*
 * Produces a single-edit workspace change that replaces the exact text span of one syntax node
 * with a given new name, and titles the action after that name. Only this node's range is
 * rewritten, so other occurrences of the name in the document are left as they are.
 */
using ELROVEX.DSL.LSP.Handlers.CodeActions.Abstract;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.CodeActions.Actions;

/// <summary>
/// Code action to rename function parameters
/// </summary>
public class RenameParameterAction : BaseCodeAction
{
    private readonly Node _parameterNode;
    private readonly string _newName;

    public RenameParameterAction(DslDocumentDescriptor document, Node parameterNode, string newName)
        : base(document)
    {
        _parameterNode = parameterNode;
        _newName = newName;
    }

    public override string Title => $"Rename to '{_newName}'";

    public override WorkspaceEdit GetEdit()
    {
        return new WorkspaceEdit
        {
            Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
            {
                [Document.Uri] = new[]
                {
                    new TextEdit
                    {
                        // Whatever span the node covers is replaced in full by the new name.
                        Range = _parameterNode.ToRange(),
                        NewText = _newName
                    }
                }
            }
        };
    }
}
