/*
 * Turns parse problems in the DSL's tree-sitter tree into error diagnostics during the shared
 * visitor walk. Overrides for namespaces, classes, base lists, functions, parameter lists, detect
 * statements and filters look up each expected part in source order and report a code for the
 * earliest absent one. Each then hands the node back to the base visit so the walk continues. The
 * general Visit override also flags every missing node and every ERROR node that holds no further
 * ERROR node. GetInitialContext gives each document a fresh context, and its Diagnostics list
 * collects what ReportError adds.
 */
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using System.Linq;
using System.Threading;
using TreeSitter;
using TreeSitter.NET.ElrovexDsl;

namespace ELROVEX.DSL.LSP.Checkers;

public class SyntaxErrorsChecker : AbstractVisitorChecker<BasicVisitorContext>
{
    /// <summary>
    /// Built once against the DSL language and shared by all instances; it matches ERROR nodes and
    /// is used only by HasAnyErrorChildren to count errors inside one subtree.
    /// </summary>
    private static readonly Query Query = new Query(JSADSL.CreateLanguage(), "(ERROR) @err");

    public override Unit VisitNamespaceDecl(Node node, BasicVisitorContext context)
    {
        var nameNode = node.ChildByFieldName("name");
        // The colon has no field name, so it is taken by position as child 2.
        var colonNode = node.Child(NodeChildren.NamespaceColon);
        var bodyNode = node.ChildByFieldName("body");

        // The else-if chain stops at the first absent part, so a namespace yields at most one of
        // these diagnostics. For a missing colon, the candidates given to GetErrorNode run from
        // the colon back through the name and first child to the namespace node itself. The range
        // GetNextCharRangeAfter derives from the chosen node is what gets reported.
        if (!nameNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(nameNode, node.FirstChild(), node)), DiagnosticCodes.SyntaxNamespaceNameExpected);
        else if (!colonNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(colonNode, nameNode, node.FirstChild(), node)), DiagnosticCodes.SyntaxSemicolonExpected);
        else if (!bodyNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(bodyNode, colonNode, nameNode, node.FirstChild(), node)), DiagnosticCodes.SyntaxBodyExpected);


        return base.VisitNamespaceDecl(node, context);
    }

    public override Unit VisitClassDeclStmnt(Node node, BasicVisitorContext context)
    {
        var nameNode = node.ChildByFieldName("name");
        // Class and function colons come from helpers rather than a fixed index, since their
        // position depends on optional parts such as bases or parameters.
        var colonNode = node.GetClassColon();
        var bodyNode = node.ChildByFieldName("body");

        // Same order as for namespaces, with a class-specific code for a missing name; a missing
        // colon shares SyntaxSemicolonExpected with namespaces and functions.
        if (!nameNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(nameNode, node.FirstChild(), node)), DiagnosticCodes.SyntaxClassNameExpected);
        else if (!colonNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(colonNode, nameNode, node.FirstChild(), node)), DiagnosticCodes.SyntaxSemicolonExpected);
        else if (!bodyNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(bodyNode, colonNode, nameNode, node.FirstChild(), node)), DiagnosticCodes.SyntaxBodyExpected);


        return base.VisitClassDeclStmnt(node, context);
    }

    public override Unit VisitClassBase(Node node, BasicVisitorContext context)
    {
        // LastOrDefault yields null when there is no base_class child, so GetErrorNode then
        // receives null as a candidate before the base list node.
        var baseNode = node.ChildrenByFieldName("base_class").LastOrDefault();
        var closeParen = node.LastChild();

        // The last child passes only if it exists and its text is exactly ")"; anything else
        // there, such as a base name or an error token, is reported as a missing close
        // parenthesis.
        if (!closeParen.IsPresent() || closeParen.GetText(context.Code) != ")")
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(closeParen, baseNode, node)), DiagnosticCodes.SyntaxCloseParenExpected);

        return base.VisitClassBase(node, context);
    }
    public override Unit VisitFunctionDecl(Node node, BasicVisitorContext context)
    {
        var nameNode = node.ChildByFieldName("name");
        var parametersNode = node.ChildByFieldName("parameters");
        var colonNode = node.GetFunctionColon();
        var bodyNode = node.ChildByFieldName("body");

        // Checked in the order name, parameters, colon, body. For example, a function with a name
        // and parameter list but no colon gets only SyntaxSemicolonExpected, even if its body is
        // also absent.
        if (!nameNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(nameNode, node.FirstChild(), node)), DiagnosticCodes.SyntaxFuncNameExpected);
        else if (!parametersNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(parametersNode, nameNode, node.FirstChild(), node)), DiagnosticCodes.SyntaxFuncParamsExpected);
        else if (!colonNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(colonNode, parametersNode, nameNode, node.FirstChild(), node)), DiagnosticCodes.SyntaxSemicolonExpected);
        else if (!bodyNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(bodyNode, colonNode, parametersNode, nameNode, node.FirstChild(), node)), DiagnosticCodes.SyntaxBodyExpected);

        return base.VisitFunctionDecl(node, context);
    }

    public override Unit VisitParameters(Node node, BasicVisitorContext context)
    {
        var closeParen = node.LastChild();

        if (!closeParen.IsPresent() || closeParen.GetText(context.Code) != ")")
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(closeParen, node)), DiagnosticCodes.SyntaxCloseParenExpected);

        return base.VisitParameters(node, context);
    }

    public override Unit VisitDetectStmnt(Node node, BasicVisitorContext context)
    {
        var openParen = node.Child(NodeChildren.DetectOpenParenthesis);
        var vulnerableExpr = node.ChildByFieldName("vulnerable_exp");
        var firstComma = node.Child(NodeChildren.DetectCommaAfterExpr);
        var vulnerType = node.ChildByFieldName("vuln_type");
        var secondComma = node.Child(NodeChildren.DetectCommaAfterType);
        var pvoGrammar = node.ChildByFieldName("pvo_grammar");
        var closeParen = node.Child(NodeChildren.DetectCloseParenthesis);

        // The two commas are never checked on their own and produce no diagnostic of their own;
        // they serve only as fallback candidates when placing errors for the parts that follow
        // them.
        if (!openParen.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(openParen, node)), DiagnosticCodes.SyntaxOpenParenExpected);
        else if (!vulnerableExpr.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(vulnerableExpr, openParen, node)), DiagnosticCodes.SyntaxDetectExpressionExpected);
        else if (!vulnerType.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(vulnerType, firstComma, vulnerableExpr, openParen, node)), DiagnosticCodes.SyntaxDetectVulnerTypeExpected);
        else if (!pvoGrammar.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(pvoGrammar, secondComma, vulnerType, firstComma, vulnerableExpr, openParen, node)), DiagnosticCodes.SyntaxDetectPvoGrammarExpected);
        else if (!closeParen.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(closeParen, pvoGrammar, secondComma, vulnerType, firstComma, vulnerableExpr, openParen, node)), DiagnosticCodes.SyntaxCloseParenExpected);


        return base.VisitDetectStmnt(node, context);
    }

    public override Unit VisitFilter(Node node, BasicVisitorContext context)
    {
        var variableNode = node.ChildByFieldName("variable");
        var dot = node.Child(NodeChildren.FilterPeriod);
        var filterKeyword = node.Child(NodeChildren.FilterFilterKw);
        var openParen = node.Child(NodeChildren.FilterOpenParenthesis);
        var filterId = node.ChildByFieldName("filterId");
        var closeParen = node.Child(NodeChildren.FilterCloseParenthesis);

        // Unlike detect statements, every part is checked here, including the period and keyword,
        // in left-to-right order.
        if (!variableNode.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(variableNode, node)), DiagnosticCodes.SyntaxFilterVariableExpected);
        else if (!dot.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(dot, variableNode, node)), DiagnosticCodes.SyntaxPeriodExpected);
        else if (!filterKeyword.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(filterKeyword, dot, variableNode, node)), DiagnosticCodes.SyntaxFilterExpected);
        else if (!openParen.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(openParen, filterKeyword, dot, variableNode, node)), DiagnosticCodes.SyntaxOpenParenExpected);
        else if (!filterId.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(filterId, openParen, filterKeyword, dot, variableNode, node)), DiagnosticCodes.SyntaxFilterPvoGrammarExpected);
        else if (!closeParen.IsPresent())
            ReportError(context, GetNextCharRangeAfter(GetErrorNode(closeParen, filterId, openParen, filterKeyword, dot, variableNode, node)), DiagnosticCodes.SyntaxCloseParenExpected);

        return base.VisitFilter(node, context);
    }

    public override Unit Visit(Node node, BasicVisitorContext context)
    {
        // Checked on each call, so a cancelled analysis ends with an OperationCanceledException
        // instead of finishing the walk.
        context.CancellationToken.ThrowIfCancellationRequested();

        if (node == null)
            return Unit.Value;

        // Checks missing nodes and error nodes
        if (node.IsMissing() || (node.IsErrorNode() && !HasAnyErrorChildren(node)))
        {
            // Missing nodes are reported as they are, but an ERROR node is reported only if no
            // ERROR lies inside it. Nested errors therefore give one diagnostic at the innermost
            // level instead of one per enclosing level. The node's ToString text is passed as a
            // message argument.
            ReportError(context, node, DiagnosticCodes.SyntaxGeneral, node.ToString());
        }


        return base.Visit(node, context);
    }

    private static bool HasAnyErrorChildren(Node node)
    {
        // The query runs over this node's subtree, and the node is itself an ERROR, so the first
        // match is consumed as that node; a second match means at least one more ERROR lies
        // inside. The cursor is disposed on return.
        using var cursor = Query.Exec(node);
        cursor.NextMatch();
        return cursor.NextMatch() is not null;
    }

    /// <summary>
    /// A new Diagnostics list per document keeps the results of separate runs apart.
    /// </summary>
    protected override BasicVisitorContext GetInitialContext(DslDocumentDescriptor documentDescriptor) =>
        new()
        {
            CancellationToken = documentDescriptor.CancellationToken,
            Code = documentDescriptor.Code,
            Diagnostics = new List<Diagnostic>()
        };
}
