/*
 * Reports two statements inside a function that share a line. At each visited node it compares
 * consecutive children that AnalysisNodeUtils.IsStatementInsideFunction accepts, then passes the
 * node on to the base visitor.
 */
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace ELROVEX.DSL.LSP.Checkers;

public class MissingNewlineChecker : AbstractVisitorChecker<BasicVisitorContext>
{
    public override Unit Visit(Node node, BasicVisitorContext context)
    {
        Node? prevChild = null;

        if (node == null)
        {
            return base.Visit(node, context);
        }

        for (uint i = 0; i < node.ChildCount(); i++)
        {
            var treeNode = node.Child(i);

            if (treeNode != null && !treeNode.IsNull() && AnalysisNodeUtils.IsStatementInsideFunction(treeNode))
            {
                if (prevChild != null)
                {
                    CheckForMissingNewlineBetween(prevChild, treeNode, context);
                }

                // Children that are not accepted are skipped without resetting prevChild, so each
                // comparison is between neighbouring statements, whatever lies between them.
                prevChild = treeNode;
            }
        }

        return base.Visit(node, context);
    }

    private void CheckForMissingNewlineBetween(Node prev, Node current, BasicVisitorContext context)
    {
        var prevEnd = prev.EndPoint();
        var currentStart = current.StartPoint();

        // The report covers the gap: a statement ending at row 3, column 10, followed by one
        // starting at row 3, column 12, gives the range 3:10 to 3:12.
        if (prevEnd.Row == currentStart.Row)
        {
            ReportError(context, new Range((int)prevEnd.Row, (int)prevEnd.Column, (int)currentStart.Row, (int)currentStart.Column),
                DiagnosticCodes.SyntaxNewlineExpected);
        }
    }


    protected override BasicVisitorContext GetInitialContext(DslDocumentDescriptor documentDescriptor)
    {
        return new BasicVisitorContext
        {
            CancellationToken = documentDescriptor.CancellationToken,
            Code = documentDescriptor.Code,
            Diagnostics = new List<Diagnostic>()
        };
    }
}
