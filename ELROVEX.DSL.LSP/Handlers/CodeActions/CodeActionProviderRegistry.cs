using ELROVEX.DSL.LSP.Handlers.CodeActions.Abstract;

namespace ELROVEX.DSL.LSP.Handlers.CodeActions;

/// <summary>
/// Registry that maps diagnostic codes to their corresponding code action providers
/// </summary>
public class CodeActionProviderRegistry
{
    /// <summary>
    /// Each diagnostic code maps to a list, so several providers can answer the same code.
    /// </summary>
    private readonly Dictionary<string, List<ICodeActionProvider>> _providers = new();

    /// <summary>
    /// Registers a code action provider for a specific diagnostic code
    /// </summary>
    /// <param name="diagnosticCode">The diagnostic code to associate with the provider</param>
    /// <param name="provider">The code action provider</param>
    public void RegisterProvider(string diagnosticCode, ICodeActionProvider provider)
    {
        // The list is created on first registration. Registering the same provider twice adds it
        // twice.
        if (!_providers.ContainsKey(diagnosticCode))
        {
            _providers[diagnosticCode] = new List<ICodeActionProvider>();
        }

        _providers[diagnosticCode].Add(provider);
    }

    /// <summary>
    /// Gets all code action providers registered for a specific diagnostic code
    /// </summary>
    /// <param name="diagnosticCode">The diagnostic code</param>
    /// <returns>Collection of code action providers</returns>
    public IEnumerable<ICodeActionProvider> GetProviders(string diagnosticCode)
    {
        // An unknown code yields an empty sequence rather than an error, so callers can iterate
        // without checking.
        return _providers.TryGetValue(diagnosticCode, out var providers)
            ? providers
            : Enumerable.Empty<ICodeActionProvider>();
    }

    /// <summary>
    /// Clears all registered providers
    /// </summary>
    public void Clear()
    {
        _providers.Clear();
    }
}
