/*
 * Extension and helper methods that answer questions about a tree-sitter syntax tree of the DSL.
 * They classify node types as statements, walk up to an enclosing function, find the node at a
 * cursor position, and read function parameters and return types. Names and types are read from
 * the `code` string passed with each node, so callers must pass the source the tree was parsed
 * from. GetFunctionInfo joins the private name reader, the type reader and GetTypeText into one
 * FunctionInfo, pairing parameters by index. The recursive finders walk every child depth first,
 * in source order.
 */
using TreeSitter;
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace ELROVEX.DSL.LSP.AnalysisUtils;

public static class AnalysisNodeUtils
{
    /// <summary>
    /// Statement kinds for the top level: declarations count, but simple_statement does not.
    /// </summary>
    public static bool IsStatement(this Node node)
    {
        return node.Type() switch
        {
            "return_statement" or "detect_statement" or "function_declaration" or "class_declaration" or "empty_declaration"
                => true,
            _ => false
        };
    }

    /// <summary>
    /// Unlike IsStatement, this set includes simple_statement and leaves out function and class
    /// declarations. It is also not an extension method.
    /// </summary>
    public static bool IsStatementInsideFunction(Node node)
    {
        return node.Type() switch
        {
            "return_statement" or "detect_statement" or "simple_statement" or "empty_declaration"
                => true,
            _ => false
        };
    }

    public static bool IsDeclarationStatement(this Node node)
    {
        return node.Type() switch
        {
            "function_declaration" or "class_declaration" or "empty_declaration"
                => true,
            _ => false
        };
    }

    /// <summary>
    /// Yields one entry per named child of the parameters field, with null for a parameter that has
    /// no type, so positions line up with the names from GetFunctionParametersNames. A null node or
    /// a missing parameters field gives an empty sequence. The Select is lazy, so texts are read
    /// only when the result is enumerated.
    /// </summary>
    public static IEnumerable<string> GetFunctionParametersTypes(Node? node, string code)
    {
        return node?.ChildByFieldName("parameters")?.NamedChildren()?.Select(child =>
        {
            var type = child.ChildByFieldName("type");
            if (type.IsPresent())
            {
                return type.GetText(code);
            }

            return null;
        }) ?? Array.Empty<string>();
    }

    /// <summary>
    /// The search starts at the parent, so the node itself is never returned even if its type
    /// matches. The loop checks both a C# null and a null tree-sitter node.
    /// </summary>
    public static Node? GetParentOfType(this Node? node, string type)
    {
        var parent = node?.Parent();
        while (parent != null && !parent.IsNull())
        {
            if (parent.Type() == type)
            {
                return parent;
            }

            parent = parent.Parent();
        }

        return null;
    }

    /// <summary>
    /// Untyped or unnamed parameters come back as null and are dropped by OfType. Outside any
    /// function the lookup gives null and the result is empty.
    /// </summary>
    public static IEnumerable<string> GetAvailableArguments(Node? node, string code)
    {
        return GetFunctionParametersNames(GetParentOfType(node, "function_declaration"), code).OfType<string>();
    }

    public static Node? GetNodeByOffset(this Tree tree, Position position, string code)
    {
        // An offset of -1 means the position could not be mapped into the text, and the method
        // returns null.
        var offset = TextDocumentUtils.GetOffsetByPosition(code, position);
        if (offset == -1) return null;

        var offsetUint = (uint)offset;
        // A zero-width range asks for the smallest node that spans that single offset.
        var node = tree.RootNode().DescendantForOffsetRange(offsetUint, offsetUint);

        if (!node.IsNull())
        {
            return node;
        }

        return null;
    }

    /// <summary>
    /// The colon is found by child index, so these indexes have to follow the grammar's child
    /// order: index 2 without bases and 4 with them.
    /// </summary>
    public static Node? GetClassColon(this Node classDeclNode)
    {
        var hasBases = classDeclNode.ChildByFieldName("bases") != null;
        var colonPosition = (uint)(hasBases ? NodeChildren.ClassWithBasesColon : NodeChildren.ClassWithoutBasesColon);
        return classDeclNode.Child(colonPosition);
    }

    /// <summary>
    /// Index 4 without a return type and 5 with one; the extra child is the return type before the
    /// name.
    /// </summary>
    public static Node? GetFunctionColon(this Node functionDeclNode)
    {
        var hasReturnType = functionDeclNode.ChildByFieldName("returnType") != null;
        var colonPosition = (uint)(hasReturnType ? NodeChildren.FunctionWithTypeColon : NodeChildren.FunctionWithoutTypeColon);
        return functionDeclNode.Child(colonPosition);
    }

    /// <summary>
    /// Looks only at the node and its immediate parent; deeper ancestors are not checked.
    /// </summary>
    public static Node? GetIdentifierNode(Node node)
    {
        if (node.Type() == "identifier")
            return node;

        var parent = node.Parent();
        if (parent != null && parent.Type() == "identifier")
            return parent;

        return null;
    }

    /// <summary>
    /// When the offset lands on the root itself, for example in trailing space after a `return`,
    /// the method probes up to 20 offsets backwards. It stops at the first node that is a
    /// return_statement or sits directly inside one.
    /// </summary>
    public static Node? FindNodeAtOffset(Node root, uint offset)
    {
        var node = root.DescendantForOffsetRange(offset, offset);

        if (node != null && node != root)
        {
            return node;
        }

        // If no probe matches, the result is the node from the last probe. For offset 5 the probes
        // cover offsets 4 down to 0, so the node at offset 0 is returned. At offset 0 no probe
        // runs and the first lookup's node is returned.
        for (uint i = 1; i <= 20; i++)
        {
            if (offset >= i)
            {
                node = root.DescendantForOffsetRange(offset - i, offset - i);
                if (node != null && node != root &&
                    (node.Type() == "return_statement" ||
                     node.Parent()?.Type() == "return_statement"))
                {
                    return node;
                }
            }
        }

        return node;
    }

    /// <summary>
    /// A null on either side, or a parameter type of exactly "Taint" (checked before trimming, with
    /// case), accepts anything. Otherwise the trimmed names are compared case-insensitively, first
    /// in full and then by their last dotted segment. For example "a.b.Request" against "request"
    /// gives "Request" and "request", which match, so the result is true.
    /// </summary>
    public static bool IsTypeCompatible(this string? paramType, string returnType)
    {
        if (paramType == null || returnType == null)
            return true;

        if (paramType == "Taint")
            return true;

        var normalizedParam = paramType.Trim();
        var normalizedReturn = returnType.Trim();

        if (normalizedParam.Equals(normalizedReturn, StringComparison.OrdinalIgnoreCase))
            return true;

        var paramParts = normalizedParam.Split('.');
        var returnParts = normalizedReturn.Split('.');

        var paramLast = paramParts.Last();
        var returnLast = returnParts.Last();

        return paramLast.Equals(returnLast, StringComparison.OrdinalIgnoreCase);
    }

    public static FunctionInfo? GetFunctionInfo(this Node node, string code)
    {
        Node? funcNode;
        if (node.Type() == "function_declaration")
        {
            funcNode = node;
        }
        else
        {
            // If no enclosing function is found, the fallback takes the last function_declaration
            // in the whole tree, not one near the node.
            funcNode = GetParentOfType(node, "function_declaration");
            if (funcNode == null)
            {
                funcNode = FindFunctionInTree(GetRootNode(node));
            }
        }

        if (funcNode == null)
            return null;

        var info = new FunctionInfo();

        var returnTypeNode = funcNode.ChildByFieldName("returnType");
        if (returnTypeNode.IsPresent())
        {
            info.ReturnType = GetTypeText(returnTypeNode, code);
        }

        // Both arrays come from the same parameter children, so index i refers to the same
        // parameter in each. A parameter without a name is skipped, but the index still advances,
        // which keeps the types aligned.
        var paramNames = GetFunctionParametersNames(funcNode, code).ToArray();
        var paramTypes = GetFunctionParametersTypes(funcNode, code).ToArray();

        for (int i = 0; i < paramNames.Length; i++)
        {
            if (paramNames[i] != null)
            {
                info.Parameters.Add(new ParameterInfo
                {
                    Name = paramNames[i],
                    Type = i < paramTypes.Length ? paramTypes[i] : null
                });
            }
        }

        return info;
    }

    public static Node GetRootNode(Node node)
    {
        var current = node;
        // The climb ends only when Parent() returns a C# null.
        while (current.Parent() != null)
        {
            current = current.Parent();
        }
        return current;
    }

    public static Node? FindContainingFunction(this Node node)
    {
        // The search starts at the parent, so passing a function_declaration finds the function
        // around it, not itself.
        var current = node.Parent();
        while (current != null)
        {
            if (current.Type() == "function_declaration")
            {
                return current;
            }
            current = current.Parent();
        }
        return null;
    }

    public static Node? FindParameterDefinition(this Node functionNode, string parameterName, string code)
    {
        // Returns the first matching identifier in the parameter list, in source order, or null
        // when there is no parameters field or no match.
        var parameters = functionNode.ChildByFieldName("parameters");
        if (parameters.IsPresent())
        {
            return FindParameterInNode(parameters, parameterName, code);
        }
        return null;
    }

    /// <summary>
    /// Finds every identifier in the body with this text, except those that directly name a
    /// function, class or parameter declaration. Each call returns a new list.
    /// </summary>
    public static List<Node> FindParameterUsages(this Node functionNode, string parameterName, string code)
    {
        var usages = new List<Node>();
        var body = functionNode.ChildByFieldName("body");
        if (body.IsPresent())
        {
            FindUsagesInNode(body, parameterName, code, usages);
        }
        return usages;
    }

    private static IEnumerable<string> GetFunctionParametersNames(Node? node, string code)
    {
        return node?.ChildByFieldName("parameters")?.NamedChildren()?.Select(child =>
        {
            var name = child.ChildByFieldName("name");
            if (name.IsPresent())
            {
                return name.GetText(code);
            }

            return null;
        }) ?? Array.Empty<string>();
    }

    private static Node? FindParameterInNode(Node node, string parameterName, string code)
    {
        // The node is tested before its children, so the first match in source order wins.
        if (node.Type() == "identifier" && node.Text(code) == parameterName)
        {
            var parent = node.Parent();
            if (parent != null)
            {
                if ((parent.Type() == "typed_parameter" || parent.Type() == "untyped_parameter"))
                {
                    return node;
                }
            }
        }

        for (uint i = 0; i < node.ChildCount(); i++)
        {
            var child = node.Child(i);
            if (child != null && !child.IsNull())
            {
                var result = FindParameterInNode(child, parameterName, code);
                if (result != null) return result;
            }
        }

        return null;
    }

    private static void FindUsagesInNode(Node node, string parameterName, string code, List<Node> usages)
    {
        // Matching does not stop the recursion, so identifiers nested under a match are still
        // visited.
        if (node.Type() == "identifier" && node.Text(code) == parameterName)
        {
            var parent = node.Parent();
            if (parent == null || (parent.Type() != "function_declaration" &&
                                   parent.Type() != "class_declaration" &&
                                   parent.Type() != "typed_parameter" &&
                                   parent.Type() != "untyped_parameter"))
            {
                usages.Add(node);
            }
        }

        for (uint i = 0; i < node.ChildCount(); i++)
        {
            var child = node.Child(i);
            if (child != null && !child.IsNull())
            {
                FindUsagesInNode(child, parameterName, code, usages);
            }
        }
    }

    /// <summary>
    /// Collects every identifier in the type subtree in pre-order, trims each, and joins them with
    /// dots, skipping "." tokens. For example `pkg . Name` becomes "pkg.Name". Identifiers anywhere
    /// in the subtree are flattened into the same dotted string.
    /// </summary>
    private static string GetTypeText(Node typeNode, string code)
    {
        var identifiers = new List<string>();

        void CollectIdentifiers(Node node)
        {
            if (node.Type() == "identifier")
            {
                identifiers.Add(node.Text(code).Trim());
            }
            
            for (uint i = 0; i < node.ChildCount(); i++)
            {
                var child = node.Child(i);
                if (child != null && !child.IsNull() && child.Type() != ".")
                {
                    CollectIdentifiers(child);
                }
            }
        }

        CollectIdentifiers(typeNode);
        return string.Join(".", identifiers);
    }

    private static Node? FindFunctionInTree(Node root)
    {
        Node? lastFunction = null;

        // Each match overwrites lastFunction, so the last function_declaration in pre-order wins,
        // including one nested inside an earlier function.
        void FindFunctions(Node node)
        {
            if (node.Type() == "function_declaration")
            {
                lastFunction = node;
            }

            for (uint i = 0; i < node.ChildCount(); i++)
            {
                var child = node.Child(i);
                if (child != null && !child.IsNull())
                {
                    FindFunctions(child);
                }
            }
        }

        FindFunctions(root);
        return lastFunction;
    }
}
