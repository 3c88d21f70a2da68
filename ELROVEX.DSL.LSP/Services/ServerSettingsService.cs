using ELROVEX.DSL.LSP.Services.Settings;

namespace ELROVEX.DSL.LSP.Services;

/// <summary>
/// Holds the current settings; an update replaces them whole.
/// </summary>
public class ServerSettingsService : IServerSettingsService
{
    public LspServerSettings Settings { get; private set; } = new();

    public void UpdateSettings(LspServerSettings settings)
    {
        Settings = settings;
    }
}
