using ELROVEX.DSL.LSP.Handlers.CodeActions.Providers;

namespace ELROVEX.DSL.LSP.Handlers.CodeActions;

/// <summary>
/// Implementation of ICodeActionsFacade that manages the registry lifecycle while exposing safe access to registration methods
/// </summary>
public class CodeActionsFacade : ICodeActionsFacade
{
    private readonly CodeActionProviderRegistry _registry;

    public CodeActionProviderRegistry Registry => _registry;

    /// <summary>
    /// Registration runs inside the constructor, so the registry is filled before anyone can read
    /// Registry.
    /// </summary>
    public CodeActionsFacade()
    {
        _registry = new CodeActionProviderRegistry();
        ConfigureProviders();
    }

    /// <summary>
    /// Configures and registers all code action providers
    /// This is the single point where all provider registrations happen
    /// </summary>
    public void ConfigureProviders()
    {
        // Clearing first makes repeated calls replace the registrations rather than duplicate
        // them.
        _registry.Clear(); // Ensure clean state

        // Register providers for specific diagnostic codes
        _registry.RegisterProvider(
            "UnnecessaryPass",
            new UnnecessaryPassCodeActionProvider());

        _registry.RegisterProvider(
            "UnusedParameter",
            new UnusedParameterCodeActionProvider());
    }
}
