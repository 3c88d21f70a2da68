/*
 * Exposes the URI of the document the current context refers to.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;

namespace ELROVEX.DSL.LSP.Abstract;

public interface IDocumentDiagnosticContext
{
    DocumentUri CurrentDocumentUri { get; }
}
