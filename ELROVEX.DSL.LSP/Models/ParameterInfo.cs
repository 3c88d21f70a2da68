using TreeSitter;

namespace ELROVEX.DSL.LSP.Models;

/// <summary>
/// One function parameter: its name, its declared type (null when untyped) and the name's node.
/// </summary>
public class ParameterInfo
{
    public required string Name { get; init; }
    public string? Type { get; init; }
    public Node? NameNode { get; init; }
}
