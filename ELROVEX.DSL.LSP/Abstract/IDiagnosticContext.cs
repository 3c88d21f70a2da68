/*
 * Exposes a mutable list in which LSP diagnostics are collected.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Abstract;

public interface IDiagnosticContext
{
    List<Diagnostic> Diagnostics { get; }
}
