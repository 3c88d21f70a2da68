using System.Collections.Concurrent;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Services;
using ELROVEX.DSL.LSP.Services.Settings;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;

namespace ELROVEX.DSL.LSP.Checkers;

/// <summary>
/// Runs per-document checkers and cross-document checkers, keeps their results per URI in separate
/// maps, and publishes the merged set so neither kind overwrites the other.
/// </summary>
public class CheckersFacade : ICheckerFacade
{
    private readonly IDocumentsStorageService _documentsStorageService;
    private readonly ILanguageServerFacade _languageServerFacade;
    private readonly IResourcesProvider _resourcesProvider;
    private readonly IServerSettingsService _settingsService;

    private List<IChecker> _docCheckers = [];

    private readonly List<IMultipleDocumentsChecker> _multipleDocCheckers =
    [
        new RedeclarationsChecker()
    ];

    private readonly ConcurrentDictionary<DocumentUri, List<Diagnostic>> _singleDocDiagnostics = new();
    private readonly ConcurrentDictionary<DocumentUri, List<Diagnostic>> _multiDocDiagnostics = new();
    private readonly object _multiDocLock = new();

    public CheckersFacade(
        IDocumentsStorageService documentsStorageService,
        ILanguageServerFacade languageServerFacade,
        IResourcesProvider resourcesProvider,
        IServerSettingsService settingsService)
    {
        _documentsStorageService = documentsStorageService;
        _languageServerFacade = languageServerFacade;
        _resourcesProvider = resourcesProvider;
        _settingsService = settingsService;

        ConfigureCheckers();
    }

    public void Start()
    {
        _documentsStorageService.DocumentChanged += OnDocumentChanged;
        _documentsStorageService.DocumentRemoved += OnDocumentRemoved;
    }

    /// <summary>
    /// Rebuilds the checker list from current settings; optional warnings are added only when
    /// enabled, then every document already checked is rechecked so the new set takes effect. The
    /// new list replaces the old one, so a check still iterating the old list is not disturbed.
    /// </summary>
    public void ConfigureCheckers()
    {
        var checkers = new List<IChecker>
        {
            new SyntaxErrorsChecker(),
            new MissingNewlineChecker(),
            new ArgumentStatementSignatureChecker(_resourcesProvider),
            new MultipleReturnStatementsChecker(),
            new DuplicateNamesChecker(),
            new NestedDeclarationsChecker(),
            new ReturnTypeChecker(_settingsService)
        };

        var diagSettings = _settingsService.Settings.Diagnostics;
        if (diagSettings.EnableUnnecessaryPassWarning)
        {
            checkers.Add(new UnnecessaryPassChecker());
        }
        if (diagSettings.EnableUnusedParameterWarning)
        {
            checkers.Add(new UnusedParametersChecker());
        }

        _docCheckers = checkers;

        foreach (var documentUri in _singleDocDiagnostics.Keys.ToList())
        {
            // The task is not awaited; cancellations are swallowed inside RunCheckersAsync.
            _ = RunCheckersAsync(documentUri);
        }
    }

    private void OnDocumentChanged(object? sender, DocumentUri documentUri)
    {
        // Checking runs off the event thread so a document change returns immediately.
        _ = Task.Run(() => RunCheckersAsync(documentUri));
    }

    private void OnDocumentRemoved(object? sender, DocumentUri documentUri)
    {
        _singleDocDiagnostics.TryRemove(documentUri, out _); 

        _multiDocDiagnostics.TryRemove(documentUri, out _);

        // Publishing an empty list clears markers the editor still shows for the removed document.
        _languageServerFacade.TextDocument.PublishDiagnostics(new PublishDiagnosticsParams
        {
            Uri = documentUri,
            Diagnostics = new Container<Diagnostic>()
        });

        // The other documents may have lost a redeclaration that pointed at the removed one.
        _ = Task.Run(() => RunMultiDocumentCheckersAsync(CancellationToken.None));
    }

    private async Task RunCheckersAsync(DocumentUri documentUri)
    {
        try
        {
            var docDescriptor = _documentsStorageService.GetDocumentDescriptor(documentUri);

            var cancellationToken = docDescriptor.CancellationToken;

            var singleDocDiags = new List<Diagnostic>(); 

            foreach (var checker in _docCheckers)
            {
                // Cancellation is checked between checkers so a newer edit stops stale work early,
                // before results are stored.
                cancellationToken.ThrowIfCancellationRequested();

                var diags = checker.CheckDocument(docDescriptor);

                singleDocDiags.AddRange(diags);
            }

            _singleDocDiagnostics[documentUri] = singleDocDiags;

            // Cross-document checks use the generation token rather than the document token,
            // because they cover every open document, not just the changed one. When a newer
            // document cancels them, this document is still published with its own results.
            try
            {
                await RunMultiDocumentCheckersAsync(docDescriptor.GenerationCancellationToken);
            }
            catch (OperationCanceledException)
            {
            }

            PublishDiagnosticsForDocument(documentUri);


        }
        catch (OperationCanceledException)
        {

        }
    }


    private Task RunMultiDocumentCheckersAsync(CancellationToken cancellationToken)
    {
        // Runs for several documents overlap; one at a time, a stale run can neither clear nor
        // overwrite the results of a newer one.
        lock (_multiDocLock)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var allDocuments = _documentsStorageService.GetAllDocumentDescriptors();

            // Results are cleared and fully recomputed across all documents each run, so a
            // redeclaration resolved in one file also disappears from the other.
            _multiDocDiagnostics.Clear();

            foreach (var multiDocChecker in _multipleDocCheckers)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var diagsByDocument = multiDocChecker.CheckDocuments(allDocuments);

                foreach (var (documentUri, diags) in diagsByDocument)
                {
                    // Several multi-document checkers may report on the same URI; their lists are
                    // appended rather than replaced.
                    _multiDocDiagnostics.AddOrUpdate(
                        documentUri,
                        diags.ToList(),
                        (_, existing) =>
                        {
                            existing.AddRange(diags);
                            return existing;
                        });
                }
            }

            // A document whose own checks have not finished yet publishes itself once they have.
            foreach (var documentUri in _multiDocDiagnostics.Keys.Where(_singleDocDiagnostics.ContainsKey))
            {
                PublishDiagnosticsForDocument(documentUri);
            }

            return Task.CompletedTask;
        }
    }

    private void PublishDiagnosticsForDocument(DocumentUri documentUri)
    {
        try
        {
            // Reads the results under the same lock, never in the middle of a cross-document run.
            lock (_multiDocLock)
            {
                var docDescriptor = _documentsStorageService.GetDocumentDescriptor(documentUri);
                var allDiags = new List<Diagnostic>();

                if (_singleDocDiagnostics.TryGetValue(documentUri, out var singleDocDiags))
                {
                    allDiags.AddRange(singleDocDiags);
                }

                if (_multiDocDiagnostics.TryGetValue(documentUri, out var multiDocDiags))
                {
                    allDiags.AddRange(multiDocDiags);
                }

                _languageServerFacade.TextDocument.PublishDiagnostics(new PublishDiagnosticsParams
                {
                    Uri = documentUri,
                    Diagnostics = new Container<Diagnostic>(allDiags),
                    Version = docDescriptor.Version
                });
            }
        }
        catch (OperationCanceledException)
        {

        }
    }
}
