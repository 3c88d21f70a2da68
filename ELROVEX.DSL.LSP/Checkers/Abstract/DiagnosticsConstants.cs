/*
 * Provides the message texts for related-information entries that point to a further declaration
 * of the same function or class name.
 */
using ELROVEX.DSL.LSP.Checkers.Codes;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Checkers.Abstract;

public static class DiagnosticsConstants
{
    public const string FunctionRedeclarationRelatedItemMessage = "one more function is declared here";
    public const string ClassRedeclarationRelatedItemMessage = "one more class is declared here";
}
