// Stand-in for OmniSharp.Extensions.LanguageProtocol.Testing's TestSourceHelpers, written for this
// project: only the line-ending normalisation the tests call.
namespace OmniSharp.Extensions.LanguageProtocol.Testing;

public static class TestSourceHelpers
{
    /// <summary>Turns "\r\n" and lone "\r" into "\n".</summary>
    public static string NormalizeLineEndings(string text) => text.Replace("\r\n", "\n").Replace('\r', '\n');
}
