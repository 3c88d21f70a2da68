/*
 * Reports repeated parameter names within one function declaration and repeated base class names
 * within one class declaration. Each check groups nodes by their source text, keeps the first node
 * of each group silent and reports every later one. It then calls the base visitor, so nested
 * declarations are checked as well. Parameters named _ are left out of the grouping and may
 * repeat.
 */
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Checkers;

public class DuplicateNamesChecker : AbstractVisitorChecker<BasicVisitorContext>
{
    /// <summary>
    /// Parameters with exactly this name are never grouped, so two parameters both named _ give no
    /// error.
    /// </summary>
    private const string AllowedDuplicateName = "_";

    public override Unit VisitFunctionDecl(Node node, BasicVisitorContext context)
    {
        var paramList = node.ChildByFieldName("parameters");

        if (paramList.IsPresent())
        {
            CheckDuplicateParameters(paramList, context);
        }

        return base.VisitFunctionDecl(node, context);
    }

    public override Unit VisitClassDeclStmnt(Node node, BasicVisitorContext context)
    {
        var basesList = node.ChildByFieldName("bases");

        if (basesList.IsPresent())
        {
            CheckDuplicateBaseClasses(basesList, context);
        }

        return base.VisitClassDeclStmnt(node, context);
    }

    private void CheckDuplicateParameters(Node parametersNode, BasicVisitorContext context)
    {
        var parameterNames = new Dictionary<string, List<Node>>();
        CollectParameters(parametersNode, parameterNames, context);

        // For parameters a, b, a, a the group for a holds three nodes, so the second and third get
        // an error and the first does not.
        foreach (var duplicate in parameterNames.Where(kvp => kvp.Value.Count > 1))
        {
            for (var i = 1; i < duplicate.Value.Count; i++)
            {
                ReportError(context, duplicate.Value[i], DiagnosticCodes.DuplicateFunctionParameterName, duplicate.Key);
            }
        }
    }

    private void CheckDuplicateBaseClasses(Node basesNode, BasicVisitorContext context)
    {
        var baseClasses = new Dictionary<string, List<Node>>();

        // Only direct children of type base_class are grouped, keyed by their full text, so two
        // bases count as duplicates only when their text matches exactly.
        for (uint i = 0; i < basesNode.ChildCount(); i++)
        {
            var child = basesNode.Child(i);
            if (child.Type() == "base_class")
            {
                var baseName = child.Text(context.Code);
                if (!baseClasses.ContainsKey(baseName))
                {
                    baseClasses[baseName] = new List<Node>();
                }
                baseClasses[baseName].Add(child);
            }
        }

        foreach (var duplicate in baseClasses.Where(kvp => kvp.Value.Count > 1))
        {
            for (var i = 1; i < duplicate.Value.Count; i++)
            {
                ReportError(context, duplicate.Value[i], DiagnosticCodes.DuplicateBaseClassName, duplicate.Key);
            }
        }
    }

    /// <summary>
    /// Searches the whole parameters subtree depth-first, not just direct children, and treats
    /// typed and untyped parameters alike. A parameter whose name is missing or not an identifier
    /// is skipped, but its children are still searched.
    /// </summary>
    private static void CollectParameters(Node node, Dictionary<string, List<Node>> parameterNames, BasicVisitorContext context)
    {
        if (node.Type() == "typed_parameter" || node.Type() == "untyped_parameter")
        {
            var nameNode = node.ChildByFieldName("name");
            if (nameNode.IsPresent() && nameNode.Type() == "identifier")
            {
                var paramName = nameNode.Text(context.Code);
                if (paramName != AllowedDuplicateName)
                {
                    if (!parameterNames.ContainsKey(paramName))
                    {
                        parameterNames[paramName] = new List<Node>();
                    }
                    parameterNames[paramName].Add(nameNode);
                }
            }
        }

        for (uint i = 0; i < node.ChildCount(); i++)
        {
            var child = node.Child(i);

            if (child != null && !child.IsNull())
            {
                CollectParameters(child, parameterNames, context);
            }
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
