/*
 * Entry point that parses the command line and starts the language server. With --stdin the server
 * uses standard input and output; otherwise it uses a single TCP connection accepted on the
 * loopback interface. Main only registers the action and invokes the parse result.
 * StartServerAsync picks the streams, builds the server and waits until it exits.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Console;
using OmniSharp.Extensions.LanguageServer.Server;

namespace ELROVEX.DSL.LSP;

internal static class Program
{
    private static readonly System.CommandLine.Option<bool> UseStdInTransportOption = new("--stdin")
    { Description = "starts the server with stdin transport (if not set, it will use sockets)" };

    private static readonly System.CommandLine.RootCommand RootCommand =
        new System.CommandLine.RootCommand("start ELROVEX DSL Language Server") { UseStdInTransportOption };

    public static async Task Main(string[] args)
    {
        RootCommand.SetAction(async res => { await StartServerAsync(res); });

        var parseResult = RootCommand.Parse(args);
        await parseResult.InvokeAsync();
    }

    private static async Task StartServerAsync(System.CommandLine.ParseResult res)
    {
        var useStdTransport = res.GetValue(UseStdInTransportOption);

        Stream inStream;
        Stream outStream;

        if (useStdTransport)
        {
            inStream = Console.OpenStandardInput();
            outStream = Console.OpenStandardOutput();
        }
        else
        {
            // One network stream carries both directions, so it serves as both input and output.
            inStream = outStream = await InitSocketTransportAsync();
        }

        var server = await ServerInitializer.InitializeLanguageServerAsync(inStream, outStream);

        await server.WaitForExit;
    }

    private static async Task<Stream> InitSocketTransportAsync()
    {
        var listener = new Socket(SocketType.Stream, ProtocolType.Tcp);
        listener.Bind(new IPEndPoint(IPAddress.Loopback, 12345)); // listen on local port 12345 for incoming requests
        // With a backlog of one and a single AcceptAsync, only the first client to connect is
        // served.
        listener.Listen(1);
        // Two minutes is 120000 milliseconds.
        listener.ReceiveTimeout = (int)System.TimeSpan.FromMinutes(2).TotalMilliseconds;

        var client = await listener.AcceptAsync();

        return new NetworkStream(client);
    }
}
