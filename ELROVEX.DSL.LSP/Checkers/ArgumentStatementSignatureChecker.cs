/*
 * Reports return, detect and filter statements that name something other than an argument of the
 * enclosing function, and detect or filter values missing from the resources provider's
 * vulnerability types or grammar names. Visiting a function declaration puts that function's
 * parameter names into the shared context, walks the body, then puts the outer list back. As a
 * result, each statement is checked against its innermost function.
 */
using System.Collections.Immutable;
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Checkers.Services;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Checkers;

public class ArgumentStatementSignatureChecker(IResourcesProvider resourcesProvider) : AbstractVisitorChecker<ArgumentStatementSignatureChecker.ArgumentStatementSignatureCheckerContext>
{
    private readonly IResourcesProvider _resourcesProvider = resourcesProvider;

    public class ArgumentStatementSignatureCheckerContext : BasicVisitorContext
    {
        /// <summary>
        /// Holds the arguments of the innermost function being walked; outside any function the
        /// list is empty, so every name checked there is reported.
        /// </summary>
        public FunctionDescriptor Function { get; set; } = new();
    }

    /// <summary>
    /// The explicit parameterless constructor makes new() run the initializer, so Arguments starts
    /// empty rather than null.
    /// </summary>
    public struct FunctionDescriptor()
    {
        public string[] Arguments = [];
    }

    /// <summary>
    /// Fetch the function parameter name list.
    /// So we can grasp the function arguments while considering return statement boundaries
    /// </summary>
    public override Unit VisitFunctionDecl(Node node, ArgumentStatementSignatureCheckerContext context)
    {
        var sourceCode = context.Code;

        // Takes the name field of each direct child of the parameters field; children without a
        // present name give null and are dropped by OfType, leaving the parameter names in
        // declaration order.
        var parameterList = node.ChildByFieldName("parameters")?
            .Children()?
            .Select(child =>
            {
                var nameNode = child.ChildByFieldName("name");
                return !nameNode.IsPresent() ? null : nameNode.GetText(sourceCode);
            })
            .OfType<string>()
            .ToArray();

        // A declaration with no parameters field gets an empty list, so the Contains calls below
        // still work.
        parameterList ??= [];

        var currentFunction = context.Function;

        var nestedFunction = new FunctionDescriptor
        {
            Arguments = parameterList
        };

        // Setting the descriptor before visiting children and restoring it afterwards scopes the
        // names: a nested function sees only its own parameters, and statements after it see the
        // outer ones again.
        context.Function = nestedFunction;
        base.VisitFunctionDecl(node, context);

        context.Function = currentFunction;

        return Unit.Value;
    }

    /// <summary>
    /// Checks return statement boundaries: only function argument declarations could be returned
    /// </summary>
    public override Unit VisitReturnStmnt(Node node, ArgumentStatementSignatureCheckerContext context)
    {
        var sourceCode = context.Code;
        // Only the first identifier child is checked; a return with no identifier child passes
        // without a report.
        var child = node.Children()
            .FirstOrDefault(child => child.Type() == "identifier");

        if (child != null && child.Type() == "identifier")
        {
            var returnIdentifier = child.GetText(sourceCode);

            // The comparison is exact and case-sensitive, so returning A from a function whose
            // argument is a is reported.
            if (!context.Function.Arguments.Contains(returnIdentifier))
            {
                ReportError(context, child, DiagnosticCodes.UnknownIdentifier, returnIdentifier);
            }
        }

        return base.VisitReturnStmnt(node, context);
    }


    public override Unit VisitDetectStmnt(Node node, ArgumentStatementSignatureCheckerContext context)
    {
        var sourceCode = context.Code;

        // The whole text of the expression must equal an argument name; the diagnostic also lists
        // the allowed names joined by ", ", such as "a, b".
        var vulnerableExpression = node.ChildByFieldName("vulnerable_exp");
        if (vulnerableExpression.IsPresent())
        {
            var vulnerableVariable = vulnerableExpression.GetText(sourceCode);
            var functionParameters = context.Function.Arguments;
            if (!functionParameters.Contains(vulnerableVariable))
            {
                ReportError(context,
                    vulnerableExpression,
                    DiagnosticCodes.OnlyFunctionArgumentsCanBePassedToDetect,
                    vulnerableVariable,
                    string.Join(", ", functionParameters));
            }
        }

        var vulnTypeNode = node.ChildByFieldName("vuln_type");

        if (vulnTypeNode.IsPresent())
        {
            var vulnType = vulnTypeNode.GetText(sourceCode);

            // Both lookups query the provider on every detect statement, and each unknown value is
            // reported at its own node, independently of the argument check.
            if (!_resourcesProvider.GetVulnerabilityTypes().Contains(vulnType))
            {
                ReportError(context, vulnTypeNode, DiagnosticCodes.UnknownVulnerabilityType, vulnType);
            }
        }

        var pvoGrammarNode = node.ChildByFieldName("pvo_grammar");

        if (pvoGrammarNode.IsPresent())
        {
            var pvoGrammar = pvoGrammarNode.GetText(sourceCode);

            if (!_resourcesProvider.GetPvoGrammars().Contains(pvoGrammar))
            {
                ReportError(context, pvoGrammarNode, DiagnosticCodes.UnknownPvoGrammar, pvoGrammar);
            }
        }



        return base.VisitDetectStmnt(node, context);
    }

    public override Unit VisitFilter(Node node, ArgumentStatementSignatureCheckerContext context)
    {
        var sourceCode = context.Code;

        var filterVariableNode = node.ChildByFieldName("variable");

        if (filterVariableNode.IsPresent())
        {
            var filteredVariable = filterVariableNode.GetText(sourceCode);
            var functionParameters = context.Function.Arguments;
            if (!functionParameters.Contains(filteredVariable))
            {
                ReportError(context,
                    filterVariableNode,
                    DiagnosticCodes.UnresolvedReferenceInFilter,
                    filteredVariable,
                    string.Join(", ", functionParameters));
            }
        }

        var filterIdNode = node.ChildByFieldName("filterId");

        if (filterIdNode.IsPresent())
        {
            var filterArgument = filterIdNode.GetText(sourceCode);

            var knownPvos = _resourcesProvider.GetPvoGrammars();
            var knownVulnerabilities = _resourcesProvider.GetVulnerabilityTypes();

            // A filter id passes if either list contains it: with grammars [g] and types [t], ids
            // g and t pass and x is reported.
            var isUnexpectedFilterArgumentUsed = !knownPvos.Contains(filterArgument) &&
                                                  !knownVulnerabilities.Contains(filterArgument);

            if (isUnexpectedFilterArgumentUsed)
            {
                ReportError(context, filterIdNode, DiagnosticCodes.UnknownFilterArgument, filterArgument);
            }
        }

        return base.VisitFilter(node, context);
    }

    /// <summary>
    /// Each document starts with a fresh diagnostics list and an empty argument list.
    /// </summary>
    protected override ArgumentStatementSignatureCheckerContext GetInitialContext(DslDocumentDescriptor documentDescriptor)
    {
        return new ArgumentStatementSignatureCheckerContext
        {
            CancellationToken = documentDescriptor.CancellationToken,
            Code = documentDescriptor.Code,
            Diagnostics = new List<Diagnostic>()
        };
    }
}
