/*
 * Exposes the current server settings and replaces them through UpdateSettings.
 */
namespace ELROVEX.DSL.LSP.Services.Settings;

public interface IServerSettingsService
{
    LspServerSettings Settings { get; }

    void UpdateSettings(LspServerSettings settings);
}
