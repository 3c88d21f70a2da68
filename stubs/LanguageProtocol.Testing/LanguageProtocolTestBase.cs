// Stand-in for OmniSharp.Extensions.LanguageProtocol.Testing's LanguageProtocolTestBase, written
// for this project: Initialize starts the real OmniSharp LanguageServer and a TestLanguageClient
// joined by in-memory pipes, and runs the initialize handshake. Disposal (IDisposable and
// IAsyncDisposable, both of which xunit v3 honours) closes every client and server it started.
using System.IO.Pipelines;
using OmniSharp.Extensions.JsonRpc.Testing;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Server;

namespace OmniSharp.Extensions.LanguageProtocol.Testing;

public abstract class LanguageProtocolTestBase : IDisposable, IAsyncDisposable
{
    private readonly CancellationTokenSource _cancellation;
    private readonly List<IDisposable> _started = [];

    protected LanguageProtocolTestBase(JsonRpcTestOptions testOptions)
    {
        _cancellation = new CancellationTokenSource(testOptions.TestTimeout);
    }

    /// <summary>Cancelled when the test is disposed, or after the options' timeout.</summary>
    protected CancellationToken CancellationToken => _cancellation.Token;

    protected async Task<(ILanguageClient client, ILanguageServer server)> Initialize(
        Action<LanguageClientOptions> clientOptionsAction, Action<LanguageServerOptions> serverOptionsAction)
    {
        // No back-pressure: a write never waits for the other side to read.
        var pipeOptions = new PipeOptions(pauseWriterThreshold: 0);
        var toServer = new Pipe(pipeOptions);
        var toClient = new Pipe(pipeOptions);

        var clientOptions = new LanguageClientOptions();
        clientOptionsAction(clientOptions);
        var client = new TestLanguageClient(clientOptions, toClient.Reader, toServer.Writer, CancellationToken);
        lock (_started) _started.Add(client);

        // From completes only once the handshake is done, so the client runs its side meanwhile.
        var serverStarting = OmniSharp.Extensions.LanguageServer.Server.LanguageServer.From(options =>
        {
            serverOptionsAction(options);
            options.WithInput(toServer.Reader).WithOutput(toClient.Writer);
        }, CancellationToken);
        var handshake = client.Initialize(CancellationToken);
        // A server that fails to start is reported at once rather than when the handshake times out.
        if (await Task.WhenAny(handshake, serverStarting) == serverStarting) await serverStarting;
        await handshake;
        var server = await serverStarting;
        lock (_started) _started.Add(server);
        return (client, server);
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        List<IDisposable> started;
        lock (_started)
        {
            started = [.. _started];
            _started.Clear();
        }
        // Clients first: closing their pipes ends the servers' input.
        foreach (var item in started.OrderBy(s => s is TestLanguageClient ? 0 : 1)) item.Dispose();
        if (!_cancellation.IsCancellationRequested) _cancellation.Cancel();
    }

    public ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }
}
