using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Workspace;
using TreeSitter;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace ELROVEX.DSL.LSP.Checkers.Abstract;

/// <summary>
/// Checks a single document: it visits the tree from the root with a fresh context and returns the
/// diagnostics gathered there.
/// </summary>
public abstract class AbstractVisitorChecker<TContext> : BaseDslVisitor<TContext>, IChecker
    where TContext : IDiagnosticContext
{
    protected abstract TContext GetInitialContext(DslDocumentDescriptor documentDescriptor);

    public List<Diagnostic> CheckDocument(DslDocumentDescriptor documentDescriptor)
    {
        var context = GetInitialContext(documentDescriptor);
        Visit(documentDescriptor.CstTree.RootNode(), context);
        // ToList returns a copy, so the caller cannot change the context's collection.
        return context.Diagnostics.ToList();
    }

    protected void ReportError(TContext context, Range range, DiagnosticCodes code, params object[] messageArgs)
    {
        context.Diagnostics.Add(new Diagnostic
        {
            Range = range,
            Severity = DiagnosticSeverity.Error,
            Message = DiagnosticMessages.Format(code, messageArgs),
            Source = LspServerConstants.ElrovexDslSourceName,
            Code = code.ToString()
        });
    }

    protected void ReportError(TContext context, Node node, DiagnosticCodes code, params object[] messageArgs)
    {
        var range = node.ToRange();
        ReportError(context, range, code, messageArgs);
    }

    protected void ReportWarning(TContext context, Node node, DiagnosticCodes code, params object[] messageArgs)
    {
        var range = node.ToRange();
        ReportWarning(context, range, code, messageArgs);
    }

    private void ReportWarning(TContext context, Range range, DiagnosticCodes code, params object[] messageArgs)
    {
        context.Diagnostics.Add(new Diagnostic
        {
            Range = range,
            Severity = DiagnosticSeverity.Warning,
            Message = DiagnosticMessages.Format(code, messageArgs),
            Source = LspServerConstants.ElrovexDslSourceName,
            Code = code.ToString()
        });
    }

    /// <summary>
    /// Returns the first non-null candidate, so callers list the preferred node first. If every
    /// candidate is null, First throws InvalidOperationException.
    /// </summary>
    protected static Node GetErrorNode(params Node[] possibleErrorNode)
    {
        return possibleErrorNode.First(node => node != null);
    }

    /// <summary>
    /// Builds a one-character range that starts at the node's end point, which is exclusive, so it
    /// covers the character right after the node, where a token is expected to follow. For an end
    /// at (2, 10) it gives (2, 10)-(2, 11). The row stays the same, so the column can point past the
    /// end of the line.
    /// </summary>
    protected static Range GetNextCharRangeAfter(Node node)
    {
        var endPoint = node.EndPoint();
        var row = (int)endPoint.Row;
        var column = (int)endPoint.Column;
        return new Range
        {
            Start = (row, column),
            End = (row, column + 1)
        };
    }
}
