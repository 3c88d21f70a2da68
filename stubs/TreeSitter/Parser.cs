// Stands in for the Tree-sitter .NET binding: a small replacement written for this project,
// P/Invoke over Debian's libtree-sitter (0.20.7).
namespace TreeSitter;

/// <summary>
/// Parses strings as UTF-16, so every offset and column the nodes report counts UTF-16 code
/// units, the same as C# string indices. The lock only guards against Dispose racing a parse;
/// callers are expected to serialize parses themselves.
/// </summary>
public class Parser : IDisposable
{
    private readonly object sync = new();
    private nint handle;

    public Parser(Language language)
    {
        handle = Native.ts_parser_new();
        if (!Native.ts_parser_set_language(handle, language.Handle))
        {
            var version = Native.ts_language_version(language.Handle);
            Native.ts_parser_delete(handle);
            handle = 0;
            GC.SuppressFinalize(this);
            throw new InvalidOperationException(
                $"The grammar has ABI version {version}, which this libtree-sitter does not support (13 to 14).");
        }
    }

    public Tree ParseString(string text) => ParseString(text, null);

    /// <summary>
    /// An old tree is only useful after it has been edited; callers here always pass null.
    /// </summary>
    public unsafe Tree ParseString(string text, Tree? oldTree)
    {
        lock (sync)
        {
            ObjectDisposedException.ThrowIf(handle == 0, this);
            nint tree;
            fixed (char* chars = text)
            {
                tree = Native.ts_parser_parse_string_encoding(handle, oldTree?.Handle ?? 0, chars,
                    (uint)text.Length * 2, Native.InputEncodingUtf16);
            }
            GC.KeepAlive(oldTree);
            if (tree == 0) throw new InvalidOperationException("Tree-sitter returned no tree.");
            return new Tree(tree, text.Length);
        }
    }

    public void Dispose()
    {
        Free();
        GC.SuppressFinalize(this);
    }

    ~Parser() => Free();

    private void Free()
    {
        lock (sync)
        {
            if (handle != 0) Native.ts_parser_delete(handle);
            handle = 0;
        }
    }
}
