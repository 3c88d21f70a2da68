/*
 * Base for checkers that analyze a set of documents together. Each CheckDocuments call creates one
 * global context that all documents share, and a fresh document context for every visit. After all
 * documents are visited, their diagnostics are gathered per URI and passed with the global context
 * to FinalizeAnalysis, which can add cross-document diagnostics.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Workspace;
using TreeSitter;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace ELROVEX.DSL.LSP.Checkers.Abstract;

public abstract class AbstractMultipleDocumentsVisitorChecker<TGlobalContext, TDocContext> : BaseDslVisitor<TDocContext>, IMultipleDocumentsChecker
    where TDocContext : IDocumentDiagnosticContext, IDiagnosticContext
{
    protected abstract TDocContext GetInitialDocumentContext(DslDocumentDescriptor documentDescriptor, TGlobalContext globalContext);

    protected abstract TGlobalContext GetInitialGlobalContext();
    
    public Dictionary<DocumentUri, List<Diagnostic>> CheckDocuments(List<DslDocumentDescriptor> documentDescriptors)
    {
        var diagnostics = new Dictionary<DocumentUri, List<Diagnostic>>();
        var globalContext = GetInitialGlobalContext();
        foreach (var docDescriptor in documentDescriptors)
        {
            var docContext = GetInitialDocumentContext(docDescriptor, globalContext);
            // Documents are visited in list order, so the global context holds data only from
            // documents already visited. A repeated URI overwrites the earlier entry.
            Visit(docDescriptor.CstTree.RootNode(), docContext);
            // The list is copied so that later additions in FinalizeAnalysis do not change the
            // document context's own collection.
            diagnostics[docDescriptor.Uri] = new List<Diagnostic>(docContext.Diagnostics);
        }

        // Runs after every document is visited, so overrides see the complete global context and
        // every document's list.
        FinalizeAnalysis(globalContext, diagnostics);

        return diagnostics;
    }

    protected virtual void FinalizeAnalysis(TGlobalContext globalContext, Dictionary<DocumentUri, List<Diagnostic>> diagnostics)
    {
    }

    /// <summary>
    /// Used during the visit: adds an error to the document context, with the diagnostic code's
    /// name as its Code.
    /// </summary>
    protected void ReportError(TDocContext context, Node node, DiagnosticCodes code, params object[] messageArgs)
    {
        var diag = new Diagnostic
        {
            Range = node.ToRange(),
            Severity = DiagnosticSeverity.Error,
            Message = DiagnosticMessages.Format(code, messageArgs),
            Source = LspServerConstants.ElrovexDslSourceName,
            Code = code.ToString()
        };

        context.Diagnostics.Add(diag);
    }

    /// <summary>
    /// Used from FinalizeAnalysis: it creates a list for a URI that has none yet, such as one not
    /// among the visited documents.
    /// </summary>
    protected void ReportError(DocumentUri uri, Diagnostic diagnostic, 
        Dictionary<DocumentUri, List<Diagnostic>> diagnostics)
    {
        if (!diagnostics.ContainsKey(uri))
        {
            diagnostics[uri] = new List<Diagnostic>();
        }

        diagnostics[uri].Add(diagnostic);
    }
}
