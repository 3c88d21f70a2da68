namespace ELROVEX.DSL.LSP.Checkers.Services;

/// <summary>
/// Represents the interface of resources access (pvo grammars, vulnerability types, etc.)
/// </summary>
/// <remarks>
/// Need a new low-level interface here for future data caching and custom logic applying.
/// </remarks>
public interface IResourcesProvider
{
    /// <summary>
    /// Returns available vulnerability types
    /// </summary>
    /// <returns></returns>
    HashSet<string> GetVulnerabilityTypes();
    
    /// <summary>
    /// Return available PVO grammars
    /// </summary>
    /// <returns></returns>
    HashSet<string> GetPvoGrammars();
    
    /// <summary>
    /// Gets language syntax documentation
    /// </summary>
    /// <returns></returns>
    string GetSyntaxDocumentation(string docName);

    /// <summary>
    /// Gets PVO documentation
    /// </summary>
    /// <param name="docName"></param>
    /// <returns></returns>
    string GetPvoGrammarDocumentation(string docName);

    /// <summary>
    /// Gets vulnerability type documentation
    /// </summary>
    /// <param name="docName"></param>
    /// <returns></returns>
    string GetVulnerTypesDocumentation(string docName);
    
    /// <summary>
    /// Gets vulnerability type or PVO grammar documentation
    /// </summary>
    /// <param name="docName"></param>
    /// <returns></returns>
    string GetVulnerTypesOrGrammarDocumentation(string docName);
}
