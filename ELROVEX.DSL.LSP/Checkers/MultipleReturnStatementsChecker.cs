/*
 * Reports every return statement after the first in each function body. A single tree-sitter
 * query, compiled once for the class, is run over the body. Because of that, return statements at
 * any depth under the body are counted.
 */
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;
using TreeSitter.NET.ElrovexDsl;

namespace ELROVEX.DSL.LSP.Checkers;

public class MultipleReturnStatementsChecker : AbstractVisitorChecker<BasicVisitorContext>
{
    public override Unit VisitFunctionDecl(Node node, BasicVisitorContext context)
    {
        var body = node.ChildByFieldName("body");

        if (!body.IsPresent())
        {
            return base.VisitFunctionDecl(node, context);
        }

        var returnStatements = GetReturnStatements(body);

        // With three returns in a body, the second and third get an error, while the first in the
        // query's match order is kept.
        if (returnStatements.Count > 1)
        {
            for (var i = 1; i < returnStatements.Count; i++)
            {
                ReportError(context, returnStatements[i], DiagnosticCodes.MultipleReturnStatements);
            }
        }

        return base.VisitFunctionDecl(node, context);
    }

    private List<Node> GetReturnStatements(Node functionBody)
    {
        var returnStatements = new List<Node>();
        // The using declaration disposes the query cursor when the method returns.
        using var matches = Query.Exec(functionBody);
        QueryMatch match;

        while ((match = matches.NextMatch()) != null)
        {
            foreach (var capture in match.Captures)
            {
                if (capture.Node.Type() == "return_statement")
                {
                    returnStatements.Add(capture.Node);
                }
            }
        }

        return returnStatements;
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

    private static readonly Query Query = new(JSADSL.CreateLanguage(), "(return_statement) @return");
}
