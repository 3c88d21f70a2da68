/*
 * Decides what kind of completion to offer at a cursor offset in DSL text. GetCompletionByContext
 * reads the cursor line and prefix. DetermineContextByIndentation then looks for the enclosing
 * def, class or namespace header to pick a function, class or namespace context. The matching
 * analyzer checks the trimmed prefix against keyword prefixes, the return patterns or the Detect
 * call shape. It builds a CompletionDescriptor holding the kind, the code, the nearest node and,
 * when a partly typed word is found in the Tree-sitter tree, the identifier node to replace.
 */
using System.Text.RegularExpressions;
using ELROVEX.DSL.LSP.Handlers.Completion;
using TreeSitter;

namespace ELROVEX.DSL.LSP.AnalysisUtils;

public static class CompletionContextAnalyzer
{
    /// <summary>
    /// Tried in order against a return line's prefix, and a pattern whose function yields
    /// NoCompletionNeeded lets the next one run. The first fires inside an open filter( call, e.g.
    /// "return r.filter(ab" captures "ab". The second fires after a member dot: "return r.fi" gives
    /// Filter because "filter" starts with "fi", while "return r.xy" gives NoCompletionNeeded.
    /// </summary>
    private static readonly List<(Regex Pattern, Func<Match, CompletionKind> Result)> ReturnPatterns = [
        (new Regex(@"return\s+\w+\.filter\((\w*)$"), _ => CompletionKind.GrammarPvoUnionVulnerabilityType),
        (new Regex(@"return\s+\w+\.(\w*)$"), m => string.IsNullOrEmpty(m.Groups[1].Value) || "filter".StartsWith(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase) 
                                ? CompletionKind.Filter : CompletionKind.NoCompletionNeeded)
    ];

    public static CompletionDescriptor GetCompletionByContext(Node nearestNode, string code, uint offset)
    {
        // The prefix is the line text up to the cursor with leading whitespace removed, so the
        // keyword checks below see the start of the statement.
        var (currentLine, lineText, linePrefix) = TextDocumentUtils.GetLineInfoAtOffset(code, offset);

        if(currentLine < 0)
        {
            return CompletionDescriptor.NoCompletion;
        }

        // The context comes from scanning lines for indentation and header keywords, not from the
        // syntax tree; the tree is used only to locate nodes to replace.
        var context = DetermineContextByIndentation(code, currentLine);
        return context switch
        {
            CompletionKind.FunctionBody => AnalyzeFunctionContext(linePrefix, nearestNode, code, offset),
            CompletionKind.Class=> AnalyzeClassContext(linePrefix, nearestNode, code),
            CompletionKind.Namespace=> AnalyzeNamespaceContext(linePrefix, nearestNode, code),
            _ => CompletionDescriptor.Unknown
        };
    }

    private static CompletionDescriptor AnalyzeFunctionContext(string linePrefix, Node nearestNode, string code, uint offset)
    {
        // Detect is matched case-sensitively at the start of the prefix; the plain FunctionBody
        // descriptor below is returned only if the argument analysis reports NoCompletionNeeded.
        if (linePrefix.StartsWith("Detect"))
        {
            var root = AnalysisNodeUtils.GetRootNode(nearestNode);
            var callCompletion = AnalyzeDetectContext(linePrefix, nearestNode, code, offset, root);
            if (callCompletion.Kind != CompletionKind.NoCompletionNeeded)
            {
                return callCompletion;
            }

            return new CompletionDescriptor
            {
                Kind = CompletionKind.FunctionBody,
                Code = code,
                NearestNode = nearestNode,
                NodeToReplace = AnalysisNodeUtils.GetIdentifierNode(nearestNode)
            };
        }
        
        if (linePrefix.StartsWith("return"))
        {
            var root = AnalysisNodeUtils.GetRootNode(nearestNode);
            var currentNode = AnalysisNodeUtils.FindNodeAtOffset(root, offset);
            var returnContext = AnalyzeReturnContext(linePrefix, nearestNode, code, offset, root);
            if (returnContext.Kind != CompletionKind.NoCompletionNeeded)
            {
                return returnContext;
            }

            return new CompletionDescriptor
            {
                Kind = CompletionKind.ReturnStatement,
                Code = code,
                NearestNode = currentNode ?? nearestNode,
                NodeToReplace = AnalysisNodeUtils.GetIdentifierNode(currentNode ?? nearestNode)
            };
        }

        // Offers body keywords while the prefix could still grow into Detect, return or pass; an
        // empty prefix matches all three, so a blank indented line gets FunctionBody completion.
        if (TextDocumentUtils.CouldBeKeyword(linePrefix, "Detect", "return", "pass"))
        {
            return new CompletionDescriptor
            {
                Kind = CompletionKind.FunctionBody,
                Code = code,
                NearestNode = nearestNode,
                NodeToReplace = AnalysisNodeUtils.GetIdentifierNode(nearestNode)
            };
        }

        return CompletionDescriptor.NoCompletion;
    }

    private static CompletionDescriptor AnalyzeClassContext(string linePrefix, Node nearestNode, string code)
    {
        if (TextDocumentUtils.CouldBeKeyword(linePrefix, "def", "class", "pass"))
        {
            return new CompletionDescriptor
            {
                Kind = CompletionKind.Class,
                Code = code,
                NearestNode = nearestNode,
                NodeToReplace = AnalysisNodeUtils.GetIdentifierNode(nearestNode)
            };
        }

        return CompletionDescriptor.NoCompletion;
    }

    private static CompletionDescriptor AnalyzeNamespaceContext(string linePrefix, Node nearestNode, string code)
    {
        if (TextDocumentUtils.CouldBeKeyword(linePrefix, "namespace", "class", "def", "pass"))
        {
            return new CompletionDescriptor
            {
                Kind = CompletionKind.Namespace,
                Code = code,
                NearestNode = nearestNode,
                NodeToReplace = AnalysisNodeUtils.GetIdentifierNode(nearestNode)
            };
        }

        return CompletionDescriptor.NoCompletion;
    }

    /// <summary>
    /// Returns the first kind other than NoCompletionNeeded together with the identifier under the
    /// captured word; otherwise NoCompletion, and the caller falls back to a ReturnStatement
    /// descriptor.
    /// </summary>
    private static CompletionDescriptor AnalyzeReturnContext(string linePrefix, Node nearestNode, string code, uint offset, Node root)
    {
        foreach (var (pattern, resultFunc) in ReturnPatterns)
        {
            var match = pattern.Match(linePrefix);
            if (match.Success)
            {
                var result = resultFunc(match);
                if (result != CompletionKind.NoCompletionNeeded)
                {
                    var nodeToReplace = FindNodeToReplace(match.Groups.Count > 1 ? match.Groups[1].Value : "", offset, root, nearestNode, code);
                    
                    return new CompletionDescriptor
                    {
                        Kind = result,
                        Code = code,
                        NearestNode = nearestNode,
                        NodeToReplace = nodeToReplace
                    };
                }
            }
        }

        return CompletionDescriptor.NoCompletion;
    }

    /// <summary>
    /// Works out which Detect argument the cursor is in and which word is being typed: for
    /// "Detect(a, b, fo" the content is "a, b, fo", giving ArgumentPosition 3 and prefix "fo".
    /// </summary>
    private static CompletionDescriptor AnalyzeDetectContext(string linePrefix, Node nearestNode, string code, uint offset, Node root)
    {
        // Matches Detect followed by any number of open parentheses, so it succeeds even before a
        // parenthesis is typed.
        var detectMatch = Regex.Match(linePrefix, @"Detect\(*");
        
        if (!detectMatch.Success)
        {
            return CompletionDescriptor.NoCompletion;
        }

        var content = linePrefix.Substring(detectMatch.Index + detectMatch.Length);
        
        var argCount = content.Count(c => c == ',') + 1;
        
        var lastCommaIndex = content.LastIndexOf(',');
        
        var prefix = lastCommaIndex >= 0 ? content.Substring(lastCommaIndex + 1).Trim() : content.Trim();
        
        // A trailing closing parenthesis, as in "Detect(a, fo)", is stripped so only the word
        // remains.
        if(prefix.EndsWith(")"))
        {
            prefix = prefix.Substring(0, prefix.Length - 1).Trim();
        }

        Node? nodeToReplace = null;
        if (!string.IsNullOrEmpty(prefix))
        {
            // The smallest node covering the word's span may be a parent, so its direct children
            // are searched for an identifier next.
            var startOffset = offset - (uint)prefix.Length;
            nodeToReplace = root.DescendantForOffsetRange(startOffset, offset);
            
            if (nodeToReplace != null && nodeToReplace.Type() != "identifier")
            {
                for (uint i = 0; i < nodeToReplace.ChildCount(); i++)
                {
                    var child = nodeToReplace.Child(i);
                    if (child != null && child.Type() == "identifier")
                    {
                        nodeToReplace = child;
                        break;
                    }
                }
                // Failing that, nearestNode is used only if it is an identifier whose text equals
                // the prefix exactly; otherwise the non-identifier node is kept.
                if (nodeToReplace.Type() != "identifier")
                {
                    if (nearestNode.Type() == "identifier" && nearestNode.Text(code) == prefix)
                    {
                        nodeToReplace = nearestNode;
                    }
                }
            }
        }

        // DetectArguments is returned whenever the regex matched, even with an empty prefix and a
        // null NodeToReplace.
        return new CompletionDescriptor
        {
            Kind = CompletionKind.DetectArguments,
            Code = code,
            NearestNode = nearestNode,
            NodeToReplace = nodeToReplace,
            AdditionalData = new Dictionary<string, object>
            {
                ["ArgumentPosition"] = argCount
            }
        };
    }

    private static CompletionKind DetermineContextByIndentation(string code, int currentLine)
    {
        var lines = TextDocumentUtils.GetLines(code);

        if ( currentLine < 0 || currentLine >= lines.Length)
            return CompletionKind.Unknown;

        var currentLineText = lines[currentLine];
        var currentIndent = TextDocumentUtils.GetIndentationLevel(currentLineText);

        var (blockType, blockStartLine) = FindContainingBlock(lines, currentLine, currentIndent);

        // A def header gives FunctionBody directly; class and namespace headers get a further scan
        // between the header and the cursor line, and a namespace with no less-indented def or
        // class stays Namespace.
        return blockType switch
        {
            "def" => CompletionKind.FunctionBody,
            "class" when HasNestedFunction(lines, blockStartLine, currentLine, currentIndent) => 
                CompletionKind.FunctionBody,
            "class" => CompletionKind.Class,
            "namespace" => CheckNestedContext(lines, blockStartLine, currentLine, currentIndent) switch
            {
                CompletionKind.Unknown => CompletionKind.Namespace,
                var context => context
            },
            _ => CompletionKind.Unknown
        };
    }

    /// <summary>
    /// Scans upward for the nearest non-blank line indented less than the cursor line that starts
    /// with def, class or namespace plus a space and ends with a colon. Less-indented lines that
    /// are not such headers do not stop the search, and it returns (null, -1) when no header is
    /// found.
    /// </summary>
    private static (string? blockType, int startLine) FindContainingBlock(
        string[] lines, int currentLine, int currentIndent)
    {
        for (int i = currentLine - 1; i >= 0; i--)
        {
            var line = lines[i];
            var trimmed = line.Trim();

            if (string.IsNullOrWhiteSpace(trimmed))
                continue;

            var lineIndent = TextDocumentUtils.GetIndentationLevel(line);

            if (lineIndent >= currentIndent)
                continue;

            if (trimmed.StartsWith("def ") && trimmed.EndsWith(":"))
                return ("def", i);

            if (trimmed.StartsWith("class ") && trimmed.EndsWith(":"))
                return ("class", i);

            if (trimmed.StartsWith("namespace ") && trimmed.EndsWith(":"))
                return ("namespace", i);
        }

        return (null, -1);
    }

    /// <summary>
    /// Looks only strictly between the header and the cursor line for a def header indented less
    /// than the cursor line.
    /// </summary>
    private static bool HasNestedFunction(string[] lines, int startLine, int endLine, int targetIndent)
    {
        for (int i = startLine + 1; i < endLine; i++)
        {
            var line = lines[i];
            var trimmed = line.Trim();

            if (string.IsNullOrWhiteSpace(trimmed))
                continue;

            var lineIndent = TextDocumentUtils.GetIndentationLevel(line);

            if (lineIndent < targetIndent && trimmed.StartsWith("def ") && trimmed.EndsWith(":"))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans forward from the namespace header, so the earliest less-indented def or class decides,
    /// not the one closest to the cursor.
    /// </summary>
    private static CompletionKind CheckNestedContext(string[] lines, int namespaceLine, int currentLine, int currentIndent)
    {
        for (int i = namespaceLine + 1; i < currentLine; i++)
        {
            var line = lines[i];
            var trimmed = line.Trim();

            if (string.IsNullOrWhiteSpace(trimmed))
                continue;

            var lineIndent = TextDocumentUtils.GetIndentationLevel(line);

            if (lineIndent >= currentIndent)
                continue;

            if (trimmed.StartsWith("def ") && trimmed.EndsWith(":"))
                return CompletionKind.FunctionBody;

            if (trimmed.StartsWith("class ") && trimmed.EndsWith(":"))
            {
                if (HasNestedFunction(lines, i, currentLine, currentIndent))
                    return CompletionKind.FunctionBody;

                return CompletionKind.Class;
            }
        }

        return CompletionKind.Unknown;
    }

    /// <summary>
    /// First tries the node covering the word's span, then nearestNode if it is an identifier
    /// starting with the word, ignoring case; an empty word or no identifier gives null.
    /// </summary>
    private static Node? FindNodeToReplace(string text, uint offset, Node root, Node nearestNode, string code)
    {
        if (string.IsNullOrEmpty(text))
            return null;

        var startOffset = offset - (uint)text.Length;
        var node = root.DescendantForOffsetRange(startOffset, offset);
        
        if (node != null && node.Type() == "identifier")
            return node;

        if (nearestNode.Type() == "identifier" && nearestNode.Text(code).StartsWith(text, StringComparison.OrdinalIgnoreCase))
        {
            return nearestNode;
        }

        return null;
    }
}
