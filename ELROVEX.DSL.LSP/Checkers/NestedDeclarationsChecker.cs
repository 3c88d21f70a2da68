/*
 * Reports declarations nested where they are not allowed: a class declaration inside a class body,
 * and a function declaration inside a function body. Each visit hands the body to a recursive
 * walk. The walk searches every descendant for the one node type that matters and reports each
 * match as an error. Normal visiting then continues through the base visitor.
 */
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Workspace;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Checkers;

public class NestedDeclarationsChecker : AbstractVisitorChecker<BasicVisitorContext>
{
    public override Unit VisitClassDeclStmnt(Node node, BasicVisitorContext context)
    {
        var classBody = node.ChildByFieldName("body");
        if (classBody.IsPresent())
        {
            CheckNestedClasses(classBody, context);
        }

        return base.VisitClassDeclStmnt(node, context);
    }

    public override Unit VisitFunctionDecl(Node node, BasicVisitorContext context)
    {
        var functionBody = node.ChildByFieldName("body");
        if (functionBody.IsPresent())
        {
            CheckNestedFunctions(functionBody, context);
        }

        return base.VisitFunctionDecl(node, context);
    }

    private void CheckNestedClasses(Node classBody, BasicVisitorContext context)
    {
        // Only class declarations count here. Functions declared in a class body are not flagged
        // by this check.
        CheckForNestedDeclarations(classBody, "class_declaration", DiagnosticCodes.NestedClassDeclaration, context);
    }

    private void CheckNestedFunctions(Node functionBody, BasicVisitorContext context)
    {
        // The walk goes through any node that is not a function declaration, including nested
        // class bodies. So a function inside a class inside a function is still reported.
        CheckForNestedDeclarations(functionBody, "function_declaration", DiagnosticCodes.NestedFunctionDeclaration, context);
    }

    private void CheckForNestedDeclarations(Node parentBody, string declarationType, DiagnosticCodes diagnosticCode, BasicVisitorContext context)
    {
        CheckNodeRecursively(parentBody, declarationType, diagnosticCode, context);
    }

    private void CheckNodeRecursively(Node node, string declarationType, DiagnosticCodes diagnosticCode, BasicVisitorContext context)
    {
        for (uint i = 0; i < node.ChildCount(); i++)
        {
            var child = node.Child(i);
            // Missing children are skipped, so gaps in a partial parse tree do not stop the scan
            // of the remaining siblings.
            if (child == null || child.IsNull())
            {
                continue;
            }

            if (child.Type() == declarationType)
            {
                // A matched declaration is reported but not descended into. The outermost nested
                // declaration gets this diagnostic, and anything deeper inside it is not reached
                // by this walk.
                ReportError(context, child, diagnosticCode);
            }
            else
            {
                CheckNodeRecursively(child, declarationType, diagnosticCode, context);
            }
        }
    }

    /// <summary>
    /// Each document starts with a fresh, empty diagnostics list.
    /// </summary>
    protected override BasicVisitorContext GetInitialContext(DslDocumentDescriptor documentDescriptor)
    {
        return new BasicVisitorContext
        {
            CancellationToken = documentDescriptor.CancellationToken,
            Code = documentDescriptor.Code,
            Diagnostics = []
        };
    }
}
