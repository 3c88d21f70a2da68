/*
 * Classifies the cursor context for completion, so that a processor whose SupportedKind matches
 * can supply items.
 */
namespace ELROVEX.DSL.LSP.Handlers.Completion;

public enum CompletionKind
{
    Unknown,
    NoCompletionNeeded,
    Module,
    Namespace,
    Class,
    FunctionBody,
    Arguments,
    GrammarPvo,
    VulnerabilityType,
    GrammarPvoUnionVulnerabilityType,
    ReturnStatement,
    Filter,
    DetectArguments
}
