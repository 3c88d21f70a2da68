namespace ELROVEX.DSL.LSP.Tests.Utils;

/// <summary>
/// Deserialized from the JSON on the first line of a test file.
/// </summary>
public class TestContentMeta
{
    /// <summary>
    /// JsonArray<string>
    /// </summary>
    public HashSet<string> CompletionsAtIndex { get; init; }
    
    /// <summary>
    /// string
    /// </summary>
    public string ActionTitle { get; init; }

    /// <summary>
    /// JsonArray<CodeActionTestInfo>
    /// </summary>
    public List<CodeActionTestInfo> CodeActions { get; init; }
}

/// <summary>
/// One expected code action, tied to a marker name in the test content.
/// </summary>
public class CodeActionTestInfo
{
    public string Marker { get; init; }
    
    public string Title { get; init; }
    
    /// <summary>
    /// TestData relative path to result elrovex.dsl file
    /// </summary>
    public string ExpectedFile { get; init; }
}
