/*
 * Checks a list of document descriptors in one call and returns diagnostics keyed by each
 * document's URI.
 */
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Checkers.Abstract;

public interface IMultipleDocumentsChecker
{
    Dictionary<DocumentUri, List<Diagnostic>> CheckDocuments(List<DslDocumentDescriptor> documentDescriptor);
}
