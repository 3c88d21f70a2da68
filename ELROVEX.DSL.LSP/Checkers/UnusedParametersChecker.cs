/*
 * Warns about function parameters whose names never occur in the function body. For each function
 * that has both a parameter list and a body, it gathers parameter name nodes from the whole
 * parameter subtree. It also gathers the set of identifier texts found anywhere in the body, and
 * compares the two by plain text. Names starting with an underscore are exempt.
 */
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Models;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Checkers;

public class UnusedParametersChecker : AbstractVisitorChecker<BasicVisitorContext>
{
    /// <summary>
    /// Parameters whose name begins with this prefix are never reported, even when unused.
    /// </summary>
    private const string AllowedUnusedPrefix = "_";

    public override Unit VisitFunctionDecl(Node node, BasicVisitorContext context)
    {
        var parametersNode = node.ChildByFieldName("parameters");
        var bodyNode = node.ChildByFieldName("body");

        // A function lacking either part gets no warnings here but is still traversed.
        if (!parametersNode.IsPresent() || !bodyNode.IsPresent())
            return base.VisitFunctionDecl(node, context);

        // Collect every parameter of the function
        var parameters = CollectParameters(parametersNode, context);
        
        // Collect every identifier used in the function body
        var usedIdentifiers = CollectUsedIdentifiers(bodyNode, context);

        // Check each parameter for a use
        foreach (var parameter in parameters)
        {
            // Matching is by name text only, so any identifier with the same spelling counts as a
            // use, including one inside a nested function body. Example: for f(a, _b) whose body
            // only mentions b, a is warned, _b is exempt by prefix, and b matches neither.
            if (parameter.Name.StartsWith(AllowedUnusedPrefix) || usedIdentifiers.Contains(parameter.Name))
                continue;
                
            // A parameter that is never used gets a warning
            ReportWarning(context, parameter.NameNode, DiagnosticCodes.UnusedParameter, parameter.Name);
        }

        return base.VisitFunctionDecl(node, context);
    }

    private List<ParameterInfo> CollectParameters(Node parametersNode, BasicVisitorContext context)
    {
        var parameters = new List<ParameterInfo>();
        
        void CollectParametersRecursive(Node node)
        {
            // Check whether the node is a parameter
            if (node.Type() == "typed_parameter" || node.Type() == "untyped_parameter")
            {
                var nameNode = node.ChildByFieldName("name");
                // Only typed_parameter and untyped_parameter nodes whose name field is an
                // identifier are recorded; the recursion still descends into every child,
                // including children of recorded parameters.
                if (nameNode.IsPresent() && nameNode.Type() == "identifier")
                {
                    var name = nameNode.Text(context.Code);
                    parameters.Add(new ParameterInfo
                    {
                        Name = name,
                        NameNode = nameNode
                    });
                }
            }
            
            // Continue into the child nodes
            for (uint i = 0; i < node.ChildCount(); i++)
            {
                var child = node.Child(i);
                if (child != null && !child.IsNull())
                {
                    CollectParametersRecursive(child);
                }
            }
        }
        
        CollectParametersRecursive(parametersNode);
        return parameters;
    }

    private HashSet<string> CollectUsedIdentifiers(Node bodyNode, BasicVisitorContext context)
    {
        var usedIdentifiers = new HashSet<string>();
        
        void CollectIdentifiersRecursive(Node node)
        {
            // Collect only identifiers used as expressions, not declarations
            if (node.Type() == "identifier")
            {
                var parent = node.Parent();
                // Check that this is not the declaration of a function, class or parameter
                if (parent != null && 
                    parent.Type() != "function_declaration" &&
                    parent.Type() != "class_declaration" &&
                    parent.Type() != "typed_parameter" &&
                    parent.Type() != "untyped_parameter")
                {
                    var text = node.Text(context.Code);
                    usedIdentifiers.Add(text);
                }
            }
            
            // Continue into the child nodes
            for (uint i = 0; i < node.ChildCount(); i++)
            {
                var child = node.Child(i);
                if (child != null && !child.IsNull())
                {
                    CollectIdentifiersRecursive(child);
                }
            }
        }
        
        CollectIdentifiersRecursive(bodyNode);
        return usedIdentifiers;
    }

    /// <summary>
    /// A fresh context per document keeps warnings from separate runs apart.
    /// </summary>
    protected override BasicVisitorContext GetInitialContext(DslDocumentDescriptor documentDescriptor) =>
        new()
        {
            CancellationToken = documentDescriptor.CancellationToken,
            Code = documentDescriptor.Code,
            Diagnostics = new List<Diagnostic>()
        };
}
