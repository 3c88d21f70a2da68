/*
 * Keeps the latest parsed state of each known DSL document keyed by URI, building a new tree on
 * every update and cancelling work tied to older states. Each descriptor carries its own token,
 * which is cancelled when the document is replaced, forgotten or removed. It also carries a
 * generation token shared by all descriptors created since the previous update, and any update
 * cancels that token. A document not yet stored is read from disk on first request. All mutations
 * run under one lock.
 */
using System.Collections.Concurrent;
using System.Threading;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Workspace;

public class DocumentsStorageService(ICstBuilder cstBuilder) : IDocumentsStorageService
{
    public event EventHandler<DocumentUri>? DocumentChanged;
    public event EventHandler<DocumentUri>? DocumentRemoved;
    private readonly ICstBuilder _cstBuilder = cstBuilder;
    private readonly ConcurrentDictionary<DocumentUri, DslDocumentDescriptor> _storage = new();
    private readonly object _lock = new();
    /// <summary>
    /// This is replaced on every update, so cancelling it reaches each descriptor built under the
    /// previous generation, whatever its URI.
    /// </summary>
    private CancellationTokenSource _genCancellationTokenSource = new();

    public void UpdateDoc(DocumentUri uri, string content, int? version)
    {
        lock (_lock)
        {
            // cancel all current generation operations on previous version
            _storage.GetValueOrDefault(uri)?.CancellationTokenSource.Cancel();
            _genCancellationTokenSource.Cancel();

            // create new cancellation token for this generation
            _genCancellationTokenSource = new CancellationTokenSource();


            var doc = CreateDescriptor(uri, content, version);
            // Cancelling this descriptor's own token, on the next update, ForgetDoc or RemoveDoc
            // for the URI, disposes its tree.
            doc.CancellationToken.Register(() => { doc.CstTree.Dispose(); });

            _storage[uri] = doc;
        }

        DocumentChanged?.Invoke(null, uri);
    }

    private DslDocumentDescriptor CreateDescriptor(DocumentUri uri, string content, int? version)
    {
        var cst = _cstBuilder.BuildTreeByCode(content);
        return new DslDocumentDescriptor()
        {
            Uri = uri, Code = content, CancellationTokenSource = new(), CstTree = cst,
            Version = version, GenerationCancellationToken = _genCancellationTokenSource.Token
        };
    }

    /// <summary>
    /// Unlike RemoveDoc, this drops the document without raising DocumentRemoved.
    /// </summary>
    public void ForgetDoc(DocumentUri uri)
    {
        lock (_lock)
        {
            // cancel all operations on document
            _storage.GetValueOrDefault(uri)?.CancellationTokenSource.Cancel();

            _storage.Remove(uri, out var _);
        }
    }

    public void RemoveDoc(DocumentUri uri)
    {
        lock (_lock)
        {
            // cancel all operations on document
            _storage.GetValueOrDefault(uri)?.CancellationTokenSource.Cancel();

            _storage.Remove(uri, out var _);

            DocumentRemoved?.Invoke(this, uri);
        }
    }

    public DslDocumentDescriptor GetDocumentDescriptor(DocumentUri uri)
    {
        lock (_lock)
        {
            var document = _storage.GetValueOrDefault(uri);

            // document descriptor is already created
            if (document is not null) return document;

            // need to load document for the first time (lazy loading)
            var fileSystemPath = uri.GetFileSystemPath();
            using var reader = new FileInfo(fileSystemPath).OpenText();
            var code = reader.ReadToEnd();
            // The lock is reentrant, so the nested UpdateDoc proceeds and stores the file with
            // version 0; the recursive call then finds it stored.
            UpdateDoc(uri, code, 0);

            return GetDocumentDescriptor(uri);
        }
    }

    public List<DslDocumentDescriptor> GetAllDocumentDescriptors()
    {
        lock (_lock)
        {
            return _storage.Values.ToList();
        }
    }
}
