// Stands in for the Tree-sitter .NET binding: a small replacement written for this project,
// P/Invoke over Debian's libtree-sitter (0.20.7).
namespace TreeSitter;

/// <summary>
/// A compiled query. It is read-only once built, so one instance can be shared by many threads;
/// each Exec makes its own cursor. The native query is freed by the finalizer.
/// </summary>
public class Query
{
    private static readonly string[] errorNames = ["None", "Syntax", "NodeType", "Field", "Capture", "Structure", "Language"];

    internal nint Handle { get; }

    public Query(Language language, string source)
    {
        Handle = Native.ts_query_new(language.Handle, source, (uint)System.Text.Encoding.UTF8.GetByteCount(source),
            out var errorOffset, out var errorType);
        if (Handle == 0)
        {
            GC.SuppressFinalize(this);
            var kind = errorType >= 0 && errorType < errorNames.Length ? errorNames[errorType] : errorType.ToString();
            throw new ArgumentException($"Invalid Tree-sitter query: {kind} error at byte offset {errorOffset} in \"{source}\".", nameof(source));
        }
    }

    /// <summary>
    /// Runs the query on the node and its descendants.
    /// </summary>
    public QueryCursor Exec(Node node)
    {
        var cursor = Native.ts_query_cursor_new();
        Native.ts_query_cursor_exec(cursor, Handle, node.Raw);
        return new QueryCursor(cursor, this, node);
    }

    ~Query() => Native.ts_query_delete(Handle);
}

/// <summary>
/// Holds the query and the start node, so neither the native query nor the tree can be freed while
/// the cursor is in use. The native cursor is freed on Dispose, or by the finalizer.
/// </summary>
public sealed class QueryCursor : IDisposable
{
    private readonly Query query;
    private readonly Node node;
    private nint handle;

    internal QueryCursor(nint handle, Query query, Node node)
    {
        this.handle = handle;
        this.query = query;
        this.node = node;
    }

    /// <summary>
    /// Returns null when there are no more matches.
    /// </summary>
    public QueryMatch? NextMatch()
    {
        ObjectDisposedException.ThrowIf(handle == 0, this);
        QueryMatch? result = null;
        if (Native.ts_query_cursor_next_match(handle, out var match))
        {
            // The native capture array is only valid until the next call, so it is copied now.
            var captures = new List<QueryCapture>(match.CaptureCount);
            unsafe
            {
                var items = (TSQueryCapture*)match.Captures;
                for (var i = 0; i < match.CaptureCount; i++)
                    captures.Add(new QueryCapture(new Node(items[i].Node, node.Tree)));
            }
            result = new QueryMatch(captures);
        }
        GC.KeepAlive(query);
        GC.KeepAlive(this);
        return result;
    }

    public void Dispose()
    {
        Free();
        GC.SuppressFinalize(this);
    }

    ~QueryCursor() => Free();

    private void Free()
    {
        var old = Interlocked.Exchange(ref handle, 0);
        if (old != 0) Native.ts_query_cursor_delete(old);
    }
}

public sealed class QueryMatch
{
    internal QueryMatch(IReadOnlyList<QueryCapture> captures) => Captures = captures;

    public IReadOnlyList<QueryCapture> Captures { get; }
}

public sealed class QueryCapture
{
    internal QueryCapture(Node node) => Node = node;

    public Node Node { get; }
}
