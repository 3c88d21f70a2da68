/*
 * For each existing workspace folder, it first reads every matching file into document storage. It
 * then attaches a recursive file system watcher whose events keep storage current. The created,
 * changed and renamed handlers read files on pool tasks and store them with version 0. Deletion
 * removes the document on the event's own thread. Created and changed events load a path only when
 * it enters the known set, and deletions remove a document only when its path leaves that set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Window;
using FileSystemWatcher = System.IO.FileSystemWatcher;

namespace ELROVEX.DSL.LSP.Workspace;

/// <summary>
/// Loads every *.elrovex.dsl file in the workspace folders and keeps storage in step with creations,
/// writes, deletions and renames.
/// </summary>
public class WorkspaceWatcher : IWorkspaceWatcher, IDisposable
{
    private readonly IDocumentsStorageService _documentsStorage;
    private readonly List<FileSystemWatcher> _watchers;
    /// <summary>
    /// Paths are compared case-insensitively so one file is never tracked twice under different
    /// casing. Watcher events arrive on pool threads, so every access holds a lock on the set.
    /// </summary>
    private readonly HashSet<string> _knownFiles;
    /// <summary>
    /// This is set by StartWatching; until then, log calls are skipped through the null checks.
    /// </summary>
    private ILanguageServerFacade? _server;

    public WorkspaceWatcher(IDocumentsStorageService documentsStorage)
    {
        _documentsStorage = documentsStorage;
        _watchers = new List<FileSystemWatcher>();
        _knownFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    public void StartWatching(ILanguageServerFacade server)
    {
        _server = server;
        // A client that sends no workspace folders leaves the watcher idle.
        foreach (var workspaceFolder in server.ClientSettings.WorkspaceFolders ?? Array.Empty<WorkspaceFolder>())
        {
            var rootPath = workspaceFolder.Uri.GetFileSystemPath();
            if (Directory.Exists(rootPath))
            {
                // First, scan the directory for all existing files
                ScanDirectory(rootPath);

                // Then set up watcher for future changes
                var watcher = new FileSystemWatcher(rootPath)
                {
                    Filter = "*.elrovex.dsl",
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite
                };

                // FileName changes raise created, deleted and renamed events, and LastWrite raises
                // changed events; each handler below serves one of them.
                watcher.Created += OnFileCreated;
                watcher.Changed += OnFileChanged;
                watcher.Deleted += OnFileDeleted;
                watcher.Renamed += OnFileRenamed;

                watcher.EnableRaisingEvents = true;
                _watchers.Add(watcher);
            }
        }
    }

    private void ScanDirectory(string directoryPath)
    {
        // Recursion matches the watcher's IncludeSubdirectories, so the scan and the watcher cover
        // the same tree.
        var files = Directory.GetFiles(directoryPath, "*.elrovex.dsl", SearchOption.AllDirectories);
        foreach (var filePath in files)
        {
            try
            {
                // The path is recorded before reading, so it stays known even when reading fails,
                // and a later created event for it is ignored.
                lock (_knownFiles) _knownFiles.Add(filePath); // Track discovered file
                var uri = DocumentUri.FromFileSystemPath(filePath);
                var content = File.ReadAllText(filePath);
                _documentsStorage.UpdateDoc(uri, content, version: 0);
            }
            catch (Exception ex)
            {
                _server?.Window.LogError($"Failed to load file {filePath}: {ex.Message}");
            }
        }
    }

    private void OnFileCreated(object sender, FileSystemEventArgs e)
    {
        bool added;
        // Add returns false for a path already in the set, so a repeated created event, or one for
        // a scanned file, triggers no reload.
        lock (_knownFiles) added = _knownFiles.Add(e.FullPath);
        if (added) // Only process if not already known
        {
            // Reading and parsing run on a pool task, away from the event thread, and failures are
            // logged rather than thrown.
            Task.Run(async () =>
            {
                try
                {
                    var uri = DocumentUri.FromFileSystemPath(e.FullPath);
                    var content = await File.ReadAllTextAsync(e.FullPath);
                    _documentsStorage.UpdateDoc(uri, content, version: 0);
                    _server?.Window.LogInfo($"New file detected: {e.FullPath}");
                }
                catch (Exception ex)
                {
                    _server?.Window.LogError($"Failed to load new file {e.FullPath}: {ex.Message}");
                }
            });
        }
    }

    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        // A file written after its creation event, for example one created empty, is read again.
        lock (_knownFiles) _knownFiles.Remove(e.FullPath);
        // Because the path was just removed, the created handler always reloads it and logs it as
        // a new file.
        OnFileCreated(sender, e);
    }

    private void OnFileDeleted(object sender, FileSystemEventArgs e)
    {
        bool removed;
        lock (_knownFiles) removed = _knownFiles.Remove(e.FullPath);
        // Only recorded paths reach RemoveDoc; an unknown path is ignored.
        if (removed)
        {
            var uri = DocumentUri.FromFileSystemPath(e.FullPath);
            _documentsStorage.RemoveDoc(uri);
            _server?.Window.LogInfo($"File deleted: {e.FullPath}");
        }
    }

    private void OnFileRenamed(object sender, RenamedEventArgs e)
    {
        // Either name may lack the DSL extension, for example when a file is renamed to or from
        // another type, so each side is handled on its own.
        if (e.OldFullPath.EndsWith(".elrovex.dsl", StringComparison.OrdinalIgnoreCase))
        {
            lock (_knownFiles) _knownFiles.Remove(e.OldFullPath);
            var oldUri = DocumentUri.FromFileSystemPath(e.OldFullPath);
            // The old URI is removed even when it was never in the known set.
            _documentsStorage.RemoveDoc(oldUri);
        }

        if (e.FullPath.EndsWith(".elrovex.dsl", StringComparison.OrdinalIgnoreCase))
        {
            lock (_knownFiles) _knownFiles.Add(e.FullPath);
            // Unlike the created handler, this loads the new name without checking whether the set
            // already held it.
            Task.Run(() =>
            {
                try
                {
                    var uri = DocumentUri.FromFileSystemPath(e.FullPath);
                    var content = File.ReadAllText(e.FullPath);
                    _documentsStorage.UpdateDoc(uri, content, version: 0);
                    _server?.Window.LogInfo($"File renamed: {e.OldFullPath} -> {e.FullPath}");
                }
                catch (Exception ex)
                {
                    _server?.Window.LogError($"Failed to load renamed file {e.FullPath}: {ex.Message}");
                }
            });
        }
    }

    public void Dispose()
    {
        foreach (var watcher in _watchers)
        {
            // Raising is turned off before each watcher is disposed, and the known set is emptied
            // afterwards.
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }
        _watchers.Clear();
        lock (_knownFiles) _knownFiles.Clear();
    }
}
