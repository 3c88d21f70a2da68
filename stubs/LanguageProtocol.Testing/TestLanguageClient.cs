// Stand-in for the client side of OmniSharp.Extensions.LanguageClient (the LanguageClient that
// LanguageProtocolTestBase hands to tests), written for this project: a plain JSON-RPC peer over
// pipes, speaking the LSP base protocol (Content-Length headers). Requests and notifications go
// out through the IResponseRouter members, which the protocol's extension methods
// (RequestCompletion, DidOpenTextDocument, ...) call; responses are matched by id. Messages from
// the server are handed to the handlers registered on LanguageClientOptions (OnPublishDiagnostics,
// ...); server requests with no handler are answered with a null result.
using System.Buffers;
using System.Collections.Concurrent;
using System.IO.Pipelines;
using System.Text;
using System.Threading.Channels;
using MediatR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.JsonRpc;
using OmniSharp.Extensions.JsonRpc.Server;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.WorkDone;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Progress;
using ISerializer = OmniSharp.Extensions.JsonRpc.ISerializer;

namespace OmniSharp.Extensions.LanguageProtocol.Testing;

internal sealed class TestLanguageClient : ILanguageClient
{
    private readonly LanguageClientOptions _options;
    private readonly ISerializer _serializer;
    private readonly PipeReader _input;
    private readonly PipeWriter _output;
    private readonly object _writeLock = new();
    private readonly ConcurrentDictionary<long, (string Method, TaskCompletionSource<JToken> Task)> _pending = new();
    private readonly Channel<JObject> _notifications = Channel.CreateUnbounded<JObject>(new() { SingleReader = true });
    private readonly CancellationTokenSource _lifetime;
    private readonly ResultOnlyProgressManager _progressManager;
    private long _lastId;
    private volatile bool _closed;
    private int _disposed;

    public TestLanguageClient(LanguageClientOptions options, PipeReader input, PipeWriter output, CancellationToken lifetime)
    {
        _options = options;
        _serializer = options.Serializer;
        _input = input;
        _output = output;
        _lifetime = CancellationTokenSource.CreateLinkedTokenSource(lifetime);
        _progressManager = new ResultOnlyProgressManager(this);
    }

    public InitializeParams ClientSettings { get; private set; } = new();
    public InitializeResult ServerSettings { get; private set; } = new();
    public IProgressManager ProgressManager => _progressManager;
    public IServiceProvider Services => this;
    /// <summary>
    /// This resolves only types that this client itself implements and gives null for any other
    /// type, whereas the library's Services is its dependency-injection container holding the
    /// registered services.
    /// </summary>
    public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

    /// <summary>Starts reading, sends "initialize" with the options, then "initialized".</summary>
    public async Task Initialize(CancellationToken token)
    {
        _ = Task.Run(ReadLoop);
        _ = Task.Run(NotificationLoop);
        ClientSettings = new InitializeParams
        {
            ProcessId = Environment.ProcessId,
            Capabilities = _options.ClientCapabilities,
            ClientInfo = _options.ClientInfo!,
            RootUri = _options.RootUri!,
            RootPath = _options.RootPath,
            InitializationOptions = _options.InitializationOptions!,
            Trace = _options.Trace,
            WorkspaceFolders = _options.WorkspaceFolders && _options.RootUri is { } root
                ? new Container<WorkspaceFolder>(new WorkspaceFolder { Uri = root, Name = root.Path })
                : null!,
        };
        var result = await Request(GeneralNames.Initialize, ClientSettings, token);
        ServerSettings = FromJson<InitializeResult>(result) ?? new InitializeResult();
        SendNotification(GeneralNames.Initialized, new InitializedParams());
    }

    // ---- IResponseRouter: what the protocol's extension methods call ----

    public void SendNotification(string method) => Write(Message(null, method, null));
    public void SendNotification<T>(string method, T @params) => Write(Message(null, method, @params));
    public void SendNotification(IRequest @params) => SendNotification(MethodOf(@params), @params);
    public IResponseRouterReturns SendRequest<T>(string method, T @params) => new Returns(this, method, @params);
    public IResponseRouterReturns SendRequest(string method) => new Returns(this, method, null);

    public async Task<TResponse> SendRequest<TResponse>(IRequest<TResponse> @params, CancellationToken cancellationToken) =>
        FromJson<TResponse>(await Request(MethodOf(@params), @params, cancellationToken))!;

    public bool TryGetRequest(long id, out string method, out TaskCompletionSource<JToken> pendingTask)
    {
        var found = _pending.TryGetValue(id, out var pending);
        (method, pendingTask) = found ? pending : (null!, null!);
        return found;
    }

    private sealed class Returns(TestLanguageClient client, string method, object? @params) : IResponseRouterReturns
    {
        public async Task<TResponse> Returning<TResponse>(CancellationToken cancellationToken) =>
            client.FromJson<TResponse>(await client.Request(method, @params, cancellationToken))!;

        public Task ReturningVoid(CancellationToken cancellationToken) => client.Request(method, @params, cancellationToken);
    }

    // ---- Members no test uses ----

    public ITextDocumentLanguageClient TextDocument => throw new NotSupportedException();
    public INotebookDocumentLanguageClient NotebookDocument => throw new NotSupportedException();
    public IClientLanguageClient Client => throw new NotSupportedException();
    public IGeneralLanguageClient General => throw new NotSupportedException();
    public IWindowLanguageClient Window => throw new NotSupportedException();
    public IWorkspaceLanguageClient Workspace => throw new NotSupportedException();
    public IClientWorkDoneManager WorkDoneManager => throw new NotSupportedException();
    public IRegistrationManager RegistrationManager => throw new NotSupportedException();
    public ILanguageClientWorkspaceFoldersManager WorkspaceFoldersManager => throw new NotSupportedException();
    public IDisposable Register(Action<ILanguageClientRegistry> registryAction) => throw new NotSupportedException();
    /// <summary>
    /// This throws here; the library's Shutdown sends the shutdown request and then the exit
    /// notification.
    /// </summary>
    public Task Shutdown() => throw new NotSupportedException();

    /// <summary>Stops reading, closes the pipe to the server and fails requests still waiting.</summary>
    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
        _closed = true;
        _lifetime.Cancel();
        lock (_writeLock) _output.Complete();
        FailPending(new ObjectDisposedException(nameof(TestLanguageClient)));
    }

    // ---- Sending ----

    private async Task<JToken> Request(string method, object? @params, CancellationToken token)
    {
        if (_closed) throw new InvalidOperationException($"The connection is closed; cannot send {method}.");
        var id = Interlocked.Increment(ref _lastId);
        var pending = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, _lifetime.Token);
        linked.Token.ThrowIfCancellationRequested();
        await using var registration = linked.Token.Register(() =>
        {
            if (!_pending.TryRemove(id, out _)) return;
            pending.TrySetCanceled(linked.Token);
            try { SendNotification("$/cancelRequest", new CancelParams { Id = id }); }
            catch (InvalidOperationException) { } // the pipe is already closed
        });
        _pending[id] = (method, pending);
        try { Write(Message(id, method, @params)); }
        catch { _pending.TryRemove(id, out _); throw; }
        return await pending.Task;
    }

    private JObject Message(long? id, string method, object? @params)
    {
        var message = new JObject { ["jsonrpc"] = "2.0" };
        if (id != null) message["id"] = id.Value;
        message["method"] = method;
        if (@params != null) message["params"] = JToken.FromObject(@params, _serializer.JsonSerializer);
        return message;
    }

    private void Write(JObject message)
    {
        var body = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
        lock (_writeLock)
        {
            // The pipes are made without back-pressure, so the flush completes at once; the lock
            // keeps messages whole and in the order they were sent.
            _output.Write(Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n"));
            _output.Write(body);
            _output.FlushAsync().AsTask().GetAwaiter().GetResult();
        }
    }

    private static string MethodOf(object @params) =>
        MethodAttribute.From(@params.GetType())?.Method
        ?? throw new ArgumentException($"{@params.GetType()} has no [Method] attribute.");

    private T? FromJson<T>(JToken token) =>
        token.Type == JTokenType.Null ? default : token.ToObject<T>(_serializer.JsonSerializer);

    // ---- Receiving ----

    private async Task ReadLoop()
    {
        Exception closedBecause = new IOException("The server closed the connection.");
        try
        {
            while (true)
            {
                var read = await _input.ReadAsync(_lifetime.Token);
                var buffer = read.Buffer;
                while (TryReadMessage(ref buffer, out var json)) Dispatch(ParseObject(json));
                _input.AdvanceTo(buffer.Start, buffer.End);
                if (read.IsCompleted) break;
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception e) { closedBecause = new IOException("Reading from the server failed.", e); }
        _closed = true;
        await _input.CompleteAsync();
        _notifications.Writer.TryComplete();
        FailPending(closedBecause);
    }

    private static bool TryReadMessage(ref ReadOnlySequence<byte> buffer, out string json)
    {
        json = "";
        var reader = new SequenceReader<byte>(buffer);
        if (!reader.TryReadTo(out ReadOnlySequence<byte> headers, "\r\n\r\n"u8)) return false;
        var length = -1;
        foreach (var header in Encoding.ASCII.GetString(headers).Split("\r\n"))
            if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                length = int.Parse(header["Content-Length:".Length..].Trim());
        if (length < 0) throw new InvalidDataException("A message from the server has no Content-Length header.");
        if (reader.Remaining < length) return false;
        var body = buffer.Slice(reader.Position, length);
        json = Encoding.UTF8.GetString(body);
        buffer = buffer.Slice(body.End);
        return true;
    }

    // Like JObject.Parse, but strings that look like dates stay strings.
    private static JObject ParseObject(string json)
    {
        using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
        return JObject.Load(reader);
    }

    private void Dispatch(JObject message)
    {
        var method = (string?)message["method"];
        var id = message["id"];
        if (method == null)
        {
            if (id == null || id.Type != JTokenType.Integer || !_pending.TryRemove(id.Value<long>(), out var pending)) return;
            if (message["error"] is JObject error)
                pending.Task.TrySetException((int?)error["code"] == -32800
                    ? new RequestCancelledException(id.Value<long>())
                    : new JsonRpcException((int?)error["code"] ?? 0, id.Value<long>(),
                        $"{pending.Method} failed: {(string?)error["message"]}", error["data"]?.ToString()));
            else pending.Task.TrySetResult(message["result"] ?? JValue.CreateNull());
        }
        else if (id == null) _notifications.Writer.TryWrite(message); // handled in order, off the read loop
        else _ = Task.Run(() => Answer(id, method, message["params"]));
    }

    private async Task NotificationLoop()
    {
        await foreach (var message in _notifications.Reader.ReadAllAsync())
        {
            try { await Handle((string)message["method"]!, message["params"]); }
            catch (Exception e) { await Console.Error.WriteLineAsync($"Client handler for {message["method"]} failed: {e}"); }
        }
    }

    private async Task Answer(JToken id, string method, JToken? @params)
    {
        var response = new JObject { ["jsonrpc"] = "2.0", ["id"] = id };
        try { response["result"] = await Handle(method, @params); }
        catch (Exception e) { response["error"] = new JObject { ["code"] = -32603, ["message"] = e.Message }; }
        try { Write(response); }
        catch (InvalidOperationException) { } // the pipe is already closed
    }

    /// <summary>Runs the handler registered for <paramref name="method"/>; no handler gives null.</summary>
    private async Task<JToken> Handle(string method, JToken? @params)
    {
        IJsonRpcHandler? handler = method == GeneralNames.Progress ? _progressManager : null;
        foreach (var description in _options.Handlers)
        {
            // Only instance and factory descriptions are matched, and the first match wins;
            // handlers registered by type are never resolved here, unlike the library, which
            // builds them from its container.
            handler ??= description switch
            {
                JsonRpcHandlerInstanceDescription d when d.Method == method => d.HandlerInstance,
                JsonRpcHandlerFactoryDescription d when d.Method == method => d.HandlerFactory(this),
                _ => null,
            };
        }
        var contract = handler?.GetType().GetInterfaces()
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRequestHandler<,>));
        // A request whose handler lacks an IRequestHandler<,> contract, or that has no handler at
        // all, gets a null result; the library answers a request for an unknown method with a
        // method-not-found error instead.
        if (contract == null) return JValue.CreateNull();

        var types = contract.GetGenericArguments();
        var request = @params == null || @params.Type == JTokenType.Null
            ? Activator.CreateInstance(types[0])
            : @params.ToObject(types[0], _serializer.JsonSerializer);
        var task = (Task)contract.GetMethod("Handle")!.Invoke(handler, [request, _lifetime.Token])!;
        await task;
        var result = types[1] == typeof(Unit) ? null : task.GetType().GetProperty("Result")!.GetValue(task);
        return result == null ? JValue.CreateNull() : JToken.FromObject(result, _serializer.JsonSerializer);
    }

    private void FailPending(Exception reason)
    {
        foreach (var id in _pending.Keys)
            if (_pending.TryRemove(id, out var pending)) pending.Task.TrySetException(reason);
    }
}
