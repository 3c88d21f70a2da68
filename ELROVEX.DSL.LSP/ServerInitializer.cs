/*
 * Builds the OmniSharp language server by registering the request handlers, language-protocol
 * logging and singleton services. It also runs startup work once the client's initialize request
 * is handled. In that callback, initialization options are first turned into settings. The
 * checkers are then configured and started, code action providers are configured, and the
 * workspace watcher starts loading and tracking files. InitializeLanguageServerAsync only attaches
 * the given streams to this configuration, so the same setup serves both transports.
 */
using System.IO;
using System.Threading.Tasks;
using ELROVEX.DSL.LSP.Checkers;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Services;
using ELROVEX.DSL.LSP.Handlers.CodeActions;
using ELROVEX.DSL.LSP.Handlers.Completion;
using ELROVEX.DSL.LSP.Handlers.OnTypeFormatting;
using ELROVEX.DSL.LSP.Services;
using ELROVEX.DSL.LSP.Services.Settings;
using ELROVEX.DSL.LSP.Workspace;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Window;
using OmniSharp.Extensions.LanguageServer.Server;

namespace ELROVEX.DSL.LSP;

public static class ServerInitializer
{
    public static Task<OmniSharp.Extensions.LanguageServer.Server.LanguageServer> InitializeLanguageServerAsync(
        Stream inStream, Stream outStream)
    {
        // Handlers and services come from ConfigureElrovexLspServer; the streams decide the transport.
        return OmniSharp.Extensions.LanguageServer.Server.LanguageServer.From(opt => { opt.ConfigureElrovexLspServer().WithInput(inStream).WithOutput(outStream); });
    }

    public static LanguageServerOptions ConfigureElrovexLspServer(this LanguageServerOptions opt)
    {
        return opt
            .WithHandler<Handlers.SemanticTokens.DslSemanticTokensHandler>()
            .WithHandler<Handlers.DocUpdater.DslDocumentSyncHandler>()
            .WithHandler<Handlers.Completion.DslCompletionHandler>()
            .WithHandler<Handlers.HoverHandling.DslHoverHandler>()
            .WithHandler<Handlers.OnTypeFormatting.DslOnTypeFormattingHandler>()
            .WithHandler<Handlers.Navigation.DslGoToDefinitionHandler>()
            .WithHandler<Handlers.Navigation.DslFindReferencesHandler>()
            .WithHandler<Handlers.CodeActions.DslCodeActionHandler>()
            .WithHandler<Handlers.Configuration.DslConfigurationHandler>()
            .ConfigureLogging(loggerBuilder => { loggerBuilder.AddLanguageProtocolLogging(); }).OnInitialized(
                (server, request, _, _) =>
                {
                    var checkerService = server.GetService<ICheckerFacade>();
                    
                    // Parse and apply initialization options if provided
                    if (request.InitializationOptions is not null)
                    {
                        try
                        {
                            // Options arrive as an untyped object, so ToObject converts them; a
                            // null result falls back to default settings.
                            var lspSettings = request.InitializationOptions?.ToObject<LspServerSettings>();
                            var settingsService = server.Services.GetRequiredService<IServerSettingsService>();
                            settingsService.UpdateSettings(lspSettings ?? new LspServerSettings());
                        }
                        catch (System.Exception ex)
                        {
                            // A malformed options payload is logged to the client window, and
                            // startup continues without applying any settings.
                            server.Window.LogError($"Failed to parse initialization options: {ex.Message}");
                        }
                    }
                    
                    // Settings are applied before this point, so checkers are configured after any
                    // client options are in place.
                    checkerService.ConfigureCheckers();
                    checkerService.Start();
                    server.GetRequiredService<ICodeActionsFacade>().ConfigureProviders();

                    // The watcher receives the server so it can read the workspace folders and log
                    // to the client window.
                    server.GetService<IWorkspaceWatcher>().StartWatching(server);
                    return Task.CompletedTask;
                })
            .WithServices(services =>
            {
                // Every service is a singleton, so all handlers share one document store, one
                // parser and one checker facade.
                services.AddSingleton<IDocumentsStorageService, DocumentsStorageService>();
                services.AddSingleton<ICstBuilder, CstBuilder>();
                services.AddSingleton<ICheckerFacade, CheckersFacade>();
                services.AddSingleton<IResourcesProvider, ResourcesProvider>();
                services.AddSingleton<ICompletionProvider, CompletionProvider>();
                services.AddSingleton<ISmartIndentionProvider, SmartIndentionProvider>();
                services.AddSingleton<IWorkspaceWatcher, WorkspaceWatcher>();
                services.AddSingleton<IServerSettingsService, ServerSettingsService>();
                services.AddSingleton<ICodeActionsFacade, CodeActionsFacade>();
                // The registry is taken from the facade rather than created anew, so injected
                // consumers get the same instance the facade configures.
                services.AddSingleton<CodeActionProviderRegistry>(sp =>
                    sp.GetRequiredService<ICodeActionsFacade>().Registry);
            });
    }
}
