/*
 * Checks one document descriptor and returns the diagnostics it produces.
 */
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Checkers.Abstract;

public interface IChecker
{
    public List<Diagnostic> CheckDocument(DslDocumentDescriptor documentDescriptor);
}
