using System;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;

namespace ELROVEX.DSL.LSP.Workspace;

/// <summary>
/// Represents the interface of workspace watcher.
/// Workspace watcher is responsible for watching the workspace files.
/// It's lifecycle is bound to the LSP server process. 
/// </summary>
public interface IWorkspaceWatcher : IDisposable
{
    /// <summary>
    /// Initializes the file system watcher.
    /// Sets default interesting filters and event handlers.
    /// Should be called before <see cref="System.IO.FileSystemWatcher.EnableRaisingEvents"/> set to true.
    /// </summary>
    /// <param name="server">
    /// LSP server instance
    /// </param>
    void StartWatching(ILanguageServerFacade server);
}
