/*
 * Supplies LSP snippet text for completion items. In this syntax, ${n:text} marks a numbered tab
 * stop with default text and $0 marks the final cursor position. The raw string literals drop the
 * indentation that lines up with their closing quotes, so each body line keeps only its indent
 * relative to the header.
 */
namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public static class CompletionItemSnippets
{
    //Function templates
    public const string AddFunctionSnippet = """
                                             def ${1:Name}(${2:<arguments>}):
                                                 ${0:pass}
                                             """;

    public const string AddFunctionWithTypeSnippet = """
                                                     def ${1:Type} ${2:Name}(${3:<arguments>}):
                                                         ${0:pass}
                                                     """;

    //Namespace, class templates
    public const string AddClassSnippet = """
                                          class ${1:Name}:
                                              ${0:pass}
                                          """;

    public const string AddClassWithBaseSnippet = """
                                                  class ${1:Name}(${2:<base-classes>}):
                                                     ${0:pass}
                                                  """;

    public const string AddNamespaceSnippet = """
                                              namespace ${1:name}:
                                                  ${0:pass}
                                              """;

    //Other language kw templates
    public const string AddDetectSnippetTemplate = "Detect(${{1|{0}|}}, ${{2|{1}|}}, ${{3|{2}|}})";
    /// <summary>
    /// This is a composite format string. Doubled braces become literal braces and {0} receives the
    /// choices, so the input 'a,b' yields ${1|a,b|}, which is an LSP choice placeholder.
    /// </summary>
    public const string AddPvoGrammarSnippetTemplate = "${{1|{0}|}}";
    /// <summary>
    /// This uses the same choice pattern as the grammar template, filled with vulnerability type
    /// names instead.
    /// </summary>
    public const string AddVulnerTypeSnippetTemplate = "${{1|{0}|}}";
}
