namespace ELROVEX.DSL.LSP.Handlers.CodeActions;
    
/// <summary>
/// Represents the interface of the code action facade.
/// </summary>
public interface ICodeActionsFacade
{
    /// <summary>
    /// Gets the registry of the code action providers.
    /// </summary>
    CodeActionProviderRegistry Registry { get; }

    /// <summary>
    /// Configures the code actions.
    /// </summary>
    void ConfigureProviders();
}
