/*
 * Reads the embedded Resources.json once in the constructor into three name-to-text maps, and
 * keeps the keys of the first two as name sets. Every getter answers from that data without
 * reading the resource again.
 */
using System.Text.Json;

namespace ELROVEX.DSL.LSP.Checkers.Services;

/// <summary>
/// Serves the vulnerability types, PVO grammars and documentation texts from Resources.json, which
/// is embedded in the server assembly and read once.
/// </summary>
public class ResourcesProvider : IResourcesProvider
{
    private readonly ResourcesData _data;
    private readonly HashSet<string> _vulnerabilityTypes;
    private readonly HashSet<string> _pvoGrammars;

    public ResourcesProvider()
    {
        // If no resource has this name, the stream is null and deserialization throws, so the
        // provider cannot be built.
        using var stream = typeof(ResourcesProvider).Assembly.GetManifestResourceStream("ELROVEX.DSL.LSP.Resources.json")!;
        _data = JsonSerializer.Deserialize<ResourcesData>(stream)!;
        _vulnerabilityTypes = [.._data.VulnerabilityTypes.Keys];
        _pvoGrammars = [.._data.PvoGrammars.Keys];
    }

    /// <summary>
    /// The same set instance is returned on each call, so a caller that changes it changes it for
    /// all later callers.
    /// </summary>
    public HashSet<string> GetVulnerabilityTypes() => _vulnerabilityTypes;

    public HashSet<string> GetPvoGrammars() => _pvoGrammars;

    public string GetSyntaxDocumentation(string docName) => _data.Syntax.GetValueOrDefault(docName)!;

    public string GetPvoGrammarDocumentation(string docName) => _data.PvoGrammars.GetValueOrDefault(docName)!;

    public string GetVulnerTypesDocumentation(string docName) => _data.VulnerabilityTypes.GetValueOrDefault(docName)!;

    /// <summary>
    /// Unknown names give null rather than an exception, so ?? falls through; a name present in
    /// both maps gets the vulnerability type text.
    /// </summary>
    public string GetVulnerTypesOrGrammarDocumentation(string docName) =>
        GetVulnerTypesDocumentation(docName) ?? GetPvoGrammarDocumentation(docName);

    private record ResourcesData(
        Dictionary<string, string> VulnerabilityTypes,
        Dictionary<string, string> PvoGrammars,
        Dictionary<string, string> Syntax);
}
