/*
 * Holds a single shared name string that is used across the server.
 */
namespace ELROVEX.DSL.LSP;

public static class LspServerConstants
{
    public const string ElrovexDslSourceName = "ELROVEX DSL";
}
