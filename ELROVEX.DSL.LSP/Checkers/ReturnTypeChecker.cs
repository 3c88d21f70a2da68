/*
 * Checks return statements against the function that encloses them. Visiting a function saves the
 * previous CurrentFunction, sets the new one, visits only the body, then restores the saved one. A
 * return statement with several return expressions in a function that has a declared return type
 * is an error. When type-check warnings are turned on in the server settings, a single returned
 * expression is checked too. Its type is inferred by GetExpressionType, and a warning is given if
 * it is not compatible with the declared return type.
 */
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Models;
using ELROVEX.DSL.LSP.Services.Settings;
using ELROVEX.DSL.LSP.Workspace;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Checkers;

public class ReturnTypeChecker : AbstractVisitorChecker<ReturnTypeChecker.ReturnTypeCheckerContext>
{
    public ReturnTypeChecker(IServerSettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public override Unit VisitFunctionDecl(Node node, ReturnTypeCheckerContext context)
    {
        var sourceCode = context.Code;
        var currentFunc = node.GetFunctionInfo(sourceCode);

        if (currentFunc is null)
        {
            return base.VisitFunctionDecl(node, context);
        }

        // Saving and restoring the previous function keeps returns after a nested function checked
        // against the outer one.
        var prevFunc = context.CurrentFunction;
        context.CurrentFunction = currentFunc;

        var funcBodyNode = node.ChildByFieldName("body");
        if (funcBodyNode.IsPresent())
        {
            // Only the body is visited, and the base visitor is not called. Other children of the
            // declaration, such as the parameter list, are not walked by this checker.
            Visit(funcBodyNode, context);
        }

        context.CurrentFunction = prevFunc;

        return Unit.Value;
    }

    public override Unit VisitReturnStmnt(Node node, ReturnTypeCheckerContext context)
    {
        // A return outside any function gets no diagnostic.
        if (context.CurrentFunction is null)
        {
            return Unit.Value;
        }

        var sourceCode = context.Code;
        var returnExprNodes = node.ChildrenByFieldName("return_exp").ToList();

        // This check runs before the settings test, so the error appears even when type-check
        // warnings are off. Untyped functions may return several expressions.
        if (returnExprNodes.Count > 1)
        {
            if (context.CurrentFunction.ReturnType != null)
            {
                ReportError(context, node, DiagnosticCodes.MultipleReturnWithTypedFunction, context.CurrentFunction.ReturnType);
            }

            return Unit.Value;
        }

        if (!_settingsService.Settings.Diagnostics.EnableTypeChecksWarning) {
            return Unit.Value;
        }

        // A bare return, with zero expressions, is not type-checked.
        if (returnExprNodes.Count == 1 && context.CurrentFunction.ReturnType != null)
        {
            var returnExprNode = returnExprNodes[0];
            var exprType = GetExpressionType(returnExprNode, sourceCode, context);

            // A null type means it could not be inferred, so no warning is given.
            if (exprType != null && !exprType.IsTypeCompatible(context.CurrentFunction.ReturnType))
            {
                ReportWarning(context, returnExprNode, DiagnosticCodes.ReturnTypeMismatch, exprType, context.CurrentFunction.ReturnType);
            }
        }

        return Unit.Value;
    }

    /// <summary>
    /// Type inference is narrow. It resolves identifiers that name a parameter, taint expressions,
    /// and filter expressions whose variable names a parameter. Anything else, including locals,
    /// yields null.
    /// </summary>
    private string? GetExpressionType(Node exprNode, string sourceCode, ReturnTypeCheckerContext context)
    {
        if (!exprNode.IsPresent() || context.CurrentFunction is null)
        {
            return null;
        }

        var exprKind = exprNode.Type();

        switch (exprKind)
        {
            case "identifier":
                var identifierName = exprNode.GetText(sourceCode);
                // If several parameters share a name, the first one wins.
                var param = context.CurrentFunction.Parameters.FirstOrDefault(p => p.Name == identifierName);
                if (param is null)
                {
                    return null;
                }

                return param.Type;
            case "taint_expression":
                return "Taint";
            case "filter_expression":
                // A filter expression takes the type of the parameter named in its variable field.
                var exprVarNode = exprNode.ChildByFieldName("variable");
                if (exprVarNode.IsPresent())
                {
                    var varName = exprVarNode.GetText(sourceCode);
                    var filteredParam = context.CurrentFunction.Parameters.FirstOrDefault(p => p.Name == varName);
                    if (filteredParam is null)
                    {
                        return null;
                    }

                    return filteredParam.Type;
                }

                return null;
        }

        return null;
    }

    protected override ReturnTypeCheckerContext GetInitialContext(DslDocumentDescriptor documentDescriptor)
    {
        return new ReturnTypeCheckerContext
        {
            CancellationToken = documentDescriptor.CancellationToken,
            Code = documentDescriptor.Code,
            Diagnostics = []
        };
    }

    private IServerSettingsService _settingsService;

    public class ReturnTypeCheckerContext : BasicVisitorContext
    {
        public FunctionInfo? CurrentFunction { get; set; }
    }
}
