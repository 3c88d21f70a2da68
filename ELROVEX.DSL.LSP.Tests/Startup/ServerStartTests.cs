using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace ELROVEX.DSL.LSP.Tests.Startup;

/// <summary>
/// Starts the built server the way its users do, over stdio and over TCP, and speaks plain LSP to it.
/// </summary>
public class ServerStartTests
{
    /// <summary>
    /// Every read and write uses this token, which fires when the test run is cancelled or after 60
    /// seconds, so a silent server fails the test instead of blocking on a read.
    /// </summary>
    private readonly CancellationToken _cancellationToken =
        CancellationTokenSource.CreateLinkedTokenSource(TestContext.Current.CancellationToken,
            new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token).Token;

    [Fact]
    public async Task Stdio_InitializeAppliesInitializationOptions()
    {
        using var server = StartServer("--stdin");
        try
        {
            var input = server.StandardInput.BaseStream;
            var output = server.StandardOutput.BaseStream;
            var initOptions = new { diagnostics = new { enableUnusedParameterWarning = false } };
            var init = await RequestAsync(input, output, "initialize",
                new { processId = (int?)null, rootUri = (string?)null, capabilities = new { }, initializationOptions = initOptions });
            init.GetProperty("result").GetProperty("capabilities").GetProperty("textDocumentSync").ValueKind
                .Should().NotBe(JsonValueKind.Undefined);

            await SendAsync(input, new { jsonrpc = "2.0", method = "initialized", @params = new { } });
            const string code = "namespace a:\n    def f(used, unused):\n        return used.filter(Nothing)\n";
            await SendAsync(input, new
            {
                jsonrpc = "2.0", method = "textDocument/didOpen",
                @params = new { textDocument = new { uri = "file:///start.elrovex.dsl", languageId = "dsl", version = 1, text = code } }
            });

            JsonElement message;
            // Messages before the diagnostics, such as the initialize response or log
            // notifications, are skipped; only a textDocument/publishDiagnostics notification ends
            // the loop.
            do message = await ReadMessageAsync(output);
            while (!message.TryGetProperty("method", out var method) || method.GetString() != "textDocument/publishDiagnostics");

            // The unused parameter warning is switched off by the initialization options.
            message.GetProperty("params").GetProperty("diagnostics").EnumerateArray()
                .Select(d => d.GetProperty("code").GetString())
                .Should().Equal("UnknownFilterArgument");
        }
        finally
        {
            server.Kill();
        }
    }

    [Fact]
    public async Task Tcp_ServesTheClientThatConnects()
    {
        using var server = StartServer();
        try
        {
            using var client = new TcpClient();
            // The port refuses connections until the server listens, so each SocketException is
            // followed by a 200 ms pause and a retry. The token bounds the loop.
            while (!client.Connected)
            {
                try { await client.ConnectAsync("127.0.0.1", 12345, _cancellationToken); }
                catch (SocketException) { await Task.Delay(200, _cancellationToken); }
            }

            var stream = client.GetStream();
            var init = await RequestAsync(stream, stream, "initialize",
                new { processId = (int?)null, rootUri = (string?)null, capabilities = new { } });
            init.GetProperty("result").GetProperty("serverInfo").GetProperty("name").GetString()
                .Should().Be("ELROVEX.DSL.LSP");
        }
        finally
        {
            server.Kill();
        }
    }

    private static Process StartServer(params string[] args)
    {
        var startInfo = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ELROVEX.DSL.LSP.dll"));
        foreach (var arg in args) startInfo.ArgumentList.Add(arg);
        return Process.Start(startInfo)!;
    }

    private async Task<JsonElement> RequestAsync(Stream input, Stream output, string method, object parameters)
    {
        await SendAsync(input, new { jsonrpc = "2.0", id = 1, method, @params = parameters });
        JsonElement message;
        // Server-to-client requests also carry an id but have a method, so they are skipped along
        // with notifications. The fixed id 1 is enough because each test sends a single request.
        do message = await ReadMessageAsync(output);
        while (!message.TryGetProperty("id", out var id) || message.TryGetProperty("method", out _) || id.GetInt32() != 1);
        return message;
    }

    private async Task SendAsync(Stream input, object message)
    {
        var body = JsonSerializer.SerializeToUtf8Bytes(message);
        await input.WriteAsync(Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n"), _cancellationToken);
        await input.WriteAsync(body, _cancellationToken);
        await input.FlushAsync(_cancellationToken);
    }

    private async Task<JsonElement> ReadMessageAsync(Stream output)
    {
        var header = new StringBuilder();
        var oneByte = new byte[1];
        // The header is read one byte at a time so that no byte of the body is taken from the
        // stream. It ends at the empty line.
        while (!header.ToString().EndsWith("\r\n\r\n"))
        {
            await output.ReadExactlyAsync(oneByte, _cancellationToken);
            header.Append((char)oneByte[0]);
        }

        // For a header of Content-Length: 52 followed by two CRLFs, the first split leaves " 52"
        // plus the CRLFs, the second split leaves " 52", and Trim gives 52.
        var length = int.Parse(header.ToString().Split("Content-Length:")[1].Split("\r\n")[0].Trim());
        var body = new byte[length];
        await output.ReadExactlyAsync(body, _cancellationToken);
        return JsonDocument.Parse(body).RootElement;
    }
}
