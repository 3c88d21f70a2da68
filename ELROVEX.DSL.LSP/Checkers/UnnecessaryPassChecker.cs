/*
 * Warns about empty_declaration nodes that sit beside other statements in a namespace, class or
 * function body. Namespace and class visits scan their body with the declaration-statement test,
 * and the function visit uses the general statement test. Each scan collects the counted children
 * and the empty_declaration subset among them. It warns on each member of that subset only when
 * the subset is non-empty and smaller than the whole, and visiting then continues through the base
 * class.
 */
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Checkers;

/// <summary>
/// Checker that detects unnecessary pass statements when there are other statements in the block.
/// </summary>
public class UnnecessaryPassChecker : AbstractVisitorChecker<BasicVisitorContext>
{
    public override Unit VisitNamespaceDecl(Node node, BasicVisitorContext context)
    {
        var bodyNode = node.ChildByFieldName("body");
        if (bodyNode.IsPresent())
        {
            CheckUnnecessaryPassInDeclarationsBlock(bodyNode, context);
        }

        return base.VisitNamespaceDecl(node, context);
    }

    public override Unit VisitClassDeclStmnt(Node node, BasicVisitorContext context)
    {
        var bodyNode = node.ChildByFieldName("body");
        if (bodyNode.IsPresent())
        {
            CheckUnnecessaryPassInDeclarationsBlock(bodyNode, context);
        }

        return base.VisitClassDeclStmnt(node, context);
    }

    public override Unit VisitFunctionDecl(Node node, BasicVisitorContext context)
    {
        var bodyNode = node.ChildByFieldName("body");
        if (bodyNode.IsPresent())
        {
            CheckUnnecessaryPassInBlock(bodyNode, context);
        }

        return base.VisitFunctionDecl(node, context);
    }

    private void CheckUnnecessaryPassInDeclarationsBlock(Node declarationsBlockNode, BasicVisitorContext context)
    {
        var statements = new List<Node>();
        var emptyDeclarations = new List<Node>();

        // Iterate through all children, including anonymous tokens
        for (var i = 0u; i < declarationsBlockNode.ChildCount(); i++)
        {
            var child = declarationsBlockNode.Child(i);
            // Only direct children accepted by IsDeclarationStatement are counted; an
            // empty_declaration rejected by that test is neither counted nor warned about.
            if (child == null || child.IsNull() || !child.IsDeclarationStatement())
            {
                continue;
            }

            statements.Add(child);

            if (child.Type() == "empty_declaration")
            {
                emptyDeclarations.Add(child);
            }
        }

        // Empty declarations are a subset of the counted statements, so the first test means every
        // counted statement is empty. Example: a body with one pass and one function gives 2
        // counted and 1 empty, so the pass is warned. Two passes alone give 2 and 2, so nothing is
        // reported.
        if (statements.Count <= emptyDeclarations.Count || emptyDeclarations.Count <= 0)
        {
            return;
        }

        foreach (var emptyDeclaration in emptyDeclarations)
        {
            // Report a warning for unnecessary pass
            ReportWarning(context, emptyDeclaration, DiagnosticCodes.UnnecessaryPass);
        }
    }

    /// <summary>
    /// Same logic as the declarations-block scan, differing only in using IsStatement to decide
    /// which children count.
    /// </summary>
    private void CheckUnnecessaryPassInBlock(Node blockNode, BasicVisitorContext context)
    {
        var statements = new List<Node>();
        var emptyDeclarations = new List<Node>();

        // Iterate through all children, including anonymous tokens
        for (var i = 0u; i < blockNode.ChildCount(); i++)
        {
            var child = blockNode.Child(i);
            if (child == null || child.IsNull() || !child.IsStatement())
            {
                continue;
            }

            statements.Add(child);

            if (child.Type() == "empty_declaration")
            {
                emptyDeclarations.Add(child);
            }
        }

        if (statements.Count <= emptyDeclarations.Count || emptyDeclarations.Count <= 0)
        {
            return;
        }

        foreach (var emptyDeclaration in emptyDeclarations)
        {
            // Report a warning for unnecessary pass
            ReportWarning(context, emptyDeclaration, DiagnosticCodes.UnnecessaryPass);
        }
    }

    /// <summary>
    /// Each document gets a fresh Diagnostics list, with code and cancellation token taken from the
    /// descriptor.
    /// </summary>
    protected override BasicVisitorContext GetInitialContext(DslDocumentDescriptor documentDescriptor) =>
        new()
        {
            CancellationToken = documentDescriptor.CancellationToken,
            Code = documentDescriptor.Code,
            Diagnostics = new List<Diagnostic>()
        };
}
