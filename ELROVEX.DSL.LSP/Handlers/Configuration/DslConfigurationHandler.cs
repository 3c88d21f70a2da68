/*
 * Handles didChangeConfiguration by reading the settings payload as LspServerSettings. It stores
 * the settings and then asks the checker facade to configure its checkers. If the payload is
 * missing or deserializes to null, both steps are skipped and current settings stay in effect.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Services.Settings;

namespace ELROVEX.DSL.LSP.Handlers.Configuration;

public class DslConfigurationHandler : DidChangeConfigurationHandlerBase
{
    private IServerSettingsService _settingsService;
    private ICheckerFacade _checkerFacade;

    public DslConfigurationHandler(IServerSettingsService settingsService, ICheckerFacade checkerFacade)
    {
        _settingsService = settingsService;
        _checkerFacade = checkerFacade;
    }

    public override Task<Unit> Handle(DidChangeConfigurationParams request, CancellationToken cancellationToken)
    {
        var settings = request.Settings?.ToObject<LspServerSettings>();
        if (settings != null)
        {
            // The settings are stored before ConfigureCheckers runs.
            _settingsService.UpdateSettings(settings);
            _checkerFacade.ConfigureCheckers();
        }
        
        return Task.FromResult(Unit.Value);
    }
}
