// Stand-in for OmniSharp.Extensions.JsonRpc.Testing's JsonRpcTestOptions, written for this project:
// the tests only construct it with no arguments; it carries the time after which a test's
// CancellationToken fires, so that a hung server fails a test instead of hanging the run.
namespace OmniSharp.Extensions.JsonRpc.Testing;

public class JsonRpcTestOptions
{
    internal TimeSpan TestTimeout { get; } = TimeSpan.FromMinutes(2);
}
