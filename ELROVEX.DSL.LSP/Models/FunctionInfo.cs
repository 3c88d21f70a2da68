namespace ELROVEX.DSL.LSP.Models;

/// <summary>
/// A function's declared return type (null when it has none) and its named parameters in order.
/// </summary>
public class FunctionInfo
{
    public string? ReturnType { get; set; }
    public List<ParameterInfo> Parameters { get; } = [];
}
