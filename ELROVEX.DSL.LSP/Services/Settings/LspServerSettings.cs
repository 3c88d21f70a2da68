namespace ELROVEX.DSL.LSP.Services.Settings;

/// <summary>
/// Settings sent by the client as JSON in initializationOptions and in
/// workspace/didChangeConfiguration. Every optional warning is on unless the client turns it off.
/// </summary>
public class LspServerSettings
{
    public DiagnosticsSettings Diagnostics { get; set; } = new();
}

public class DiagnosticsSettings
{
    public bool EnableUnnecessaryPassWarning { get; set; } = true;
    public bool EnableUnusedParameterWarning { get; set; } = true;
    public bool EnableTypeChecksWarning { get; set; } = true;
}
