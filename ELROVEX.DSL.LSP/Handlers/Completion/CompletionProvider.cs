/*
 * Turns an LSP completion request into completion items. It looks up the stored document and finds
 * the smallest syntax node at the cursor offset. It then classifies the cursor context, first with
 * CompletionContextAnalyzer and then, if that gives Unknown, by walking up the tree. Every
 * processor whose SupportedKind equals the chosen kind contributes items, and their results are
 * concatenated. If no processor reports that kind, the list is empty. Cancellation from the
 * request or from the document's own token aborts the work with an OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Services;
using ELROVEX.DSL.LSP.Handlers.Completion.Processors;
using ELROVEX.DSL.LSP.Services.Settings;
using ELROVEX.DSL.LSP.Workspace;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.Completion;

public class CompletionProvider : ICompletionProvider
{
    private IDocumentsStorageService _documentsStorageService;
    private readonly List<ICompletionDescriptorProcessor> _completionProcessors;

    public CompletionProvider(IDocumentsStorageService documentsStorageService, IResourcesProvider resourcesProvider, IServerSettingsService settingsService)
    {
        _documentsStorageService = documentsStorageService;
        // Processors are built once per provider; GetCompletions selects among them by
        // SupportedKind, so adding a completion kind means adding a processor here.
        _completionProcessors =
        [
            new ArgumentsCompletionProcessor(),
            new ClassCompletionProcessor(),
            new FunctionBodyCompletionProcessor(resourcesProvider),
            new GrammarPvoCompletionProcessor(resourcesProvider),
            new GrammarPvoUnionVulnTypeCompletionProcessor(resourcesProvider),
            new ModuleCompletionProcessor(),
            new NamespaceCompletionProcessor(),
            new ReturnCompletionProcessor(resourcesProvider, settingsService),
            new VulnerTypeCompletionProcessor(resourcesProvider),
            new DetectArgumentsCompletionProcessor(resourcesProvider),
            new FilterCompletionProcessor()
        ];
    }

    public List<CompletionItem> GetCompletions(DocumentUri uri, Position position, CancellationToken cancellationToken)
    {
        var documentDescriptor = _documentsStorageService.GetDocumentDescriptor(uri);
        // Cancels if either the client cancels the request or the document's token fires, for
        // example when the document changes; the using disposes the linked source on return.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, documentDescriptor.CancellationToken);
        var linked = linkedCts.Token;
        var tree = documentDescriptor.CstTree;

        var offset = TextDocumentUtils.GetOffsetByPosition(documentDescriptor.Code, position);

        // An unmappable position yields no items rather than an error.
        if (offset == -1)
        {
            return new List<CompletionItem>();
        }
        var uintOffset = (uint) offset;
        linked.ThrowIfCancellationRequested();
        // With an empty range, tree-sitter returns the deepest node that spans the offset, so the
        // climb below starts at the innermost context.
        var nearestNode = tree.RootNode().DescendantForOffsetRange(uintOffset, uintOffset);
        if (nearestNode == null || nearestNode.IsNull())
        {
            return new List<CompletionItem>();
        }

        var completionDescriptor = GetCompletionDescriptor(nearestNode, documentDescriptor.Code, uintOffset, linked);
        // Only processors whose kind matches contribute, and their lists are concatenated in
        // registration order.
        return _completionProcessors.Where(processor => processor.SupportedKind == completionDescriptor.Kind)
            .SelectMany(processor => processor.Process(completionDescriptor)).ToList();
    }
    
    /// <summary>
    /// The context analyzer is tried first; the tree walk runs only when the analyzer answers
    /// Unknown.
    /// </summary>
    private static CompletionDescriptor GetCompletionDescriptor(Node nearestNode, string code, uint offset, CancellationToken cancellationToken)
    {
        var contextDescriptor = CompletionContextAnalyzer.GetCompletionByContext(nearestNode, code, offset);
        if (contextDescriptor.Kind != CompletionKind.Unknown)
        {
            return contextDescriptor;
        }

        return GetStandardCompletionDescriptor(nearestNode, code, cancellationToken);
    }

    /// <summary>
    /// Climbs from the cursor node toward the root, and the first recognised ancestor decides the
    /// kind. prevNode is always the child of currNode on that path, which tells which part of the
    /// ancestor holds the cursor. Because the climb starts deep, inner constructs win: a cursor in
    /// a return inside a function body matches return first. Reaching the root with no match gives
    /// Unknown.
    /// </summary>
    private static CompletionDescriptor GetStandardCompletionDescriptor(Node nearestNode, string code, CancellationToken cancellationToken)
    {
        Node? prevNode = null;
        var currNode = nearestNode;
        do
        {
            cancellationToken.ThrowIfCancellationRequested();
            switch (currNode.Type())
            {
                // prevNode is the module's child that contains the cursor, or null if the cursor
                // node is the module itself.
                case "module":
                    return new CompletionDescriptor
                    {
                        Kind = CompletionKind.Module,
                        Code = code,
                        NodeToReplace = prevNode,
                        NearestNode = nearestNode
                    };
                case "namespace_declaration":
                    // Completion inside a namespace is offered only within its declarations_block;
                    // elsewhere, such as in the header, nothing is offered.
                    if (prevNode?.Type() != "declarations_block")

                    {
                        return CompletionDescriptor.NoCompletion;
                    }

                    return new CompletionDescriptor
                    {
                        Kind = CompletionKind.Namespace,
                        Code = code,
                        NodeToReplace = prevNode,
                        NearestNode = nearestNode
                    };
                case "class_declaration":
                    // The same declarations_block rule applies to classes, but no node is marked
                    // for replacement.
                    if (prevNode?.Type() != "declarations_block")

                    {
                        return CompletionDescriptor.NoCompletion;
                    }

                    return new CompletionDescriptor
                    {
                        Kind = CompletionKind.Class,
                        Code = code,
                        NearestNode = nearestNode,
                    };
                case "function_declaration":
                    // Only the function's block gets body completions; the signature gets none.
                    if (prevNode?.Type() != "block")
                    {
                        return CompletionDescriptor.NoCompletion;
                    }

                    return new CompletionDescriptor
                    {
                        Kind = CompletionKind.FunctionBody,
                        Code = code,
                        NearestNode = nearestNode,
                    };
                case "return":
                case "return_statement":
                    return new CompletionDescriptor
                    {
                        Kind = CompletionKind.ReturnStatement,
                        Code = code,
                        NearestNode = nearestNode,
                        NodeToReplace = prevNode
                    };
                case "filter_expression":
                    // Offers argument names only when the climb came up through the filter's
                    // "variable" field; otherwise the break lets the climb go on to outer
                    // ancestors.
                    if (prevNode != null && currNode.ChildByFieldName("variable") == prevNode)
                    {
                        return new CompletionDescriptor
                        {
                            Kind = CompletionKind.Arguments,
                            Code = code,
                            NearestNode = nearestNode,
                            NodeToReplace = prevNode
                        };
                    }
                    break;
                case "detect_statement":
                    return GetCompletionDescriptorForDetect(nearestNode, code, currNode, prevNode);
                // Names and comments end the walk with no completion, even inside a construct that
                // would otherwise match.
                case "namespace_name":
                case "comment":
                    return CompletionDescriptor.NoCompletion;
            }
            
            prevNode = currNode;
            currNode = currNode.Parent();
        }
        while (currNode != null);
        
        return CompletionDescriptor.Unknown;
    }

    /// <summary>
    /// Uses the position of the cursor's child among the detect_statement children to choose a
    /// kind. Indexes 1–2 give Arguments, 3–4 VulnerabilityType and 5–6 GrammarPvo. The odd index of
    /// each pair inserts, and the even index replaces that child; for example, index 4 gives
    /// VulnerabilityType with that child as NodeToReplace. Any other index, including -1 when
    /// prevNode is null or not a direct child, means no completion.
    /// </summary>
    private static CompletionDescriptor GetCompletionDescriptorForDetect(Node nearestNode, string code, Node node, Node? prevNode)
    {
        var nodeIndex = node.Children().ToList().IndexOf(prevNode);
        return nodeIndex switch
        {
            1 => new CompletionDescriptor()
            {
                Kind = CompletionKind.Arguments,
                Code = code,
                NearestNode = nearestNode,
            },
            2 => new CompletionDescriptor()
            {
                Kind = CompletionKind.Arguments,
                Code = code,
                NearestNode = nearestNode,
                NodeToReplace = prevNode
            },
            3 => new CompletionDescriptor()
            {
                Kind = CompletionKind.VulnerabilityType,
                NearestNode = nearestNode,
                Code = code
            },
            4 => new CompletionDescriptor()
            {
                Kind = CompletionKind.VulnerabilityType,
                NearestNode = nearestNode,
                Code = code,
                NodeToReplace = prevNode
            },
            5 => new CompletionDescriptor()
            {
                Kind = CompletionKind.GrammarPvo,
                NearestNode = nearestNode,
                Code = code
            },
            6 => new CompletionDescriptor()
            {
                Kind = CompletionKind.GrammarPvo,
                NearestNode = nearestNode,
                Code = code,
                NodeToReplace = prevNode

            },
            _ => new CompletionDescriptor()
            {
                Kind = CompletionKind.NoCompletionNeeded,
                NearestNode = nearestNode,
                Code = code
            }
        };
    }
}
