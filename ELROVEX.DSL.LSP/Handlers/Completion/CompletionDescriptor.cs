/*
 * Holds the result of completion-context analysis that one processor reads: the completion kind,
 * the node at the cursor, an optional node to overwrite, the document text and optional extra
 * data.
 */
using System.Collections.Generic;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.Completion;

public struct CompletionDescriptor
{
    public required CompletionKind Kind;
    public required Node NearestNode;
    public Node NodeToReplace = null;
    
    public required string Code;
    public Dictionary<string, object>? AdditionalData { get; set; }

    public CompletionDescriptor()
    {
    }
    
    /// <summary>
    /// Shared sentinels with a null NearestNode, so code that receives them must not dereference
    /// that node.
    /// </summary>
    public static CompletionDescriptor NoCompletion = new()
        { Code = "", Kind = CompletionKind.NoCompletionNeeded, NearestNode = null };
    
    public static CompletionDescriptor Unknown = new()
        { Code = "", Kind = CompletionKind.Unknown, NearestNode = null };

}
