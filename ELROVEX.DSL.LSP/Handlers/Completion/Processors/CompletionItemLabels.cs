/*
 * Holds the labels shown for completion items. Labels ending in '...' name snippet templates that
 * insert a larger structure, while the bare words insert a single keyword.
 */
namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public static class CompletionItemLabels
{
    public const string AddFunctionLabel = "add function...";
    public const string AddFunctionWithTypeLabel = "add function with return type...";
    public const string AddDetectLabel = "add Detect(...)...";
    public const string AddPvoGrammarLabel = "add PVO grammar...";
    public const string AddNamespaceLabel = "add namespace...";
    public const string AddClassLabel = "add class...";
    public const string AddClassWithBaseLabel = "add class with base classes...";
    public const string AddVulnerabilityTypeLabel = "add vulnerability type...";
    /// <summary>
    /// Most keyword labels repeat a keyword spelling from Rules, including the capital in 'Detect'.
    /// </summary>
    public const string AddFilterKwLabel = "filter";
    /// <summary>
    /// 'pass' has no constant in Rules, but it is the default body placeholder in the snippets.
    /// </summary>
    public const string AddPassKwLabel = "pass";
    public const string AddDefKwLabel = "def";
    public const string AddDetectKwLabel = "Detect";
    public const string AddReturnKwLabel = "return";
    public const string AddNamespaceKwLabel = "namespace";
    public const string AddClassKwLabel = "class";
}
