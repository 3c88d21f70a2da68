// Stands in for the Tree-sitter .NET binding: a small replacement written for this project,
// P/Invoke over Debian's libtree-sitter (0.20.7, /usr/include/tree_sitter/api.h).
using System.Runtime.InteropServices;

namespace TreeSitter;

/// <summary>
/// Mirrors TSNode: { uint32_t context[4]; const void *id; const TSTree *tree; }, passed by value.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct TSNode
{
    public uint Context0, Context1, Context2, Context3;
    public nint Id;
    public nint Tree;
}

[StructLayout(LayoutKind.Sequential)]
internal struct TSPoint
{
    public uint Row;
    public uint Column;
}

/// <summary>
/// Mirrors TSTreeCursor: { const void *tree; const void *id; uint32_t context[2]; }.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct TSTreeCursor
{
    public nint Tree;
    public nint Id;
    public uint Context0, Context1;
}

[StructLayout(LayoutKind.Sequential)]
internal struct TSQueryCapture
{
    public TSNode Node;
    public uint Index;
}

[StructLayout(LayoutKind.Sequential)]
internal struct TSQueryMatch
{
    public uint Id;
    public ushort PatternIndex;
    public ushort CaptureCount;
    public nint Captures;
}

/// <summary>
/// The library is loaded by its soname, so the system's copy is used on x86_64 and arm64 alike.
/// C bool is one byte, hence the U1 return marshalling.
/// </summary>
internal static class Native
{
    /// <summary>
    /// Loading depends on the system having libtree-sitter.so.0 where the loader can find it; if it
    /// is absent, the first call into Native throws DllNotFoundException.
    /// </summary>
    private const string Lib = "libtree-sitter.so.0";
    internal const int InputEncodingUtf16 = 1;

    [DllImport("libc", EntryPoint = "free")]
    internal static extern void free(nint ptr);

    [DllImport(Lib)] internal static extern uint ts_language_version(nint language);
    [DllImport(Lib)] internal static extern ushort ts_language_field_id_for_name(nint language, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, uint length);

    [DllImport(Lib)] internal static extern nint ts_parser_new();
    [DllImport(Lib)] internal static extern void ts_parser_delete(nint parser);
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool ts_parser_set_language(nint parser, nint language);
    [DllImport(Lib)] internal static extern unsafe nint ts_parser_parse_string_encoding(nint parser, nint oldTree, char* text, uint length, int encoding);

    [DllImport(Lib)] internal static extern void ts_tree_delete(nint tree);
    [DllImport(Lib)] internal static extern TSNode ts_tree_root_node(nint tree);
    [DllImport(Lib)] internal static extern nint ts_tree_language(nint tree);

    [DllImport(Lib)] internal static extern nint ts_node_type(TSNode node);
    [DllImport(Lib)] internal static extern uint ts_node_start_byte(TSNode node);
    [DllImport(Lib)] internal static extern uint ts_node_end_byte(TSNode node);
    [DllImport(Lib)] internal static extern TSPoint ts_node_start_point(TSNode node);
    [DllImport(Lib)] internal static extern TSPoint ts_node_end_point(TSNode node);
    [DllImport(Lib)] internal static extern nint ts_node_string(TSNode node);
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool ts_node_is_null(TSNode node);
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool ts_node_is_named(TSNode node);
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool ts_node_is_missing(TSNode node);
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool ts_node_has_error(TSNode node);
    [DllImport(Lib)] internal static extern TSNode ts_node_parent(TSNode node);
    [DllImport(Lib)] internal static extern TSNode ts_node_child(TSNode node, uint index);
    [DllImport(Lib)] internal static extern uint ts_node_child_count(TSNode node);
    [DllImport(Lib)] internal static extern TSNode ts_node_child_by_field_name(TSNode node, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, uint length);
    [DllImport(Lib)] internal static extern TSNode ts_node_descendant_for_byte_range(TSNode node, uint start, uint end);

    [DllImport(Lib)] internal static extern TSTreeCursor ts_tree_cursor_new(TSNode node);
    [DllImport(Lib)] internal static extern void ts_tree_cursor_delete(ref TSTreeCursor cursor);
    [DllImport(Lib)] internal static extern TSNode ts_tree_cursor_current_node(ref TSTreeCursor cursor);
    [DllImport(Lib)] internal static extern ushort ts_tree_cursor_current_field_id(ref TSTreeCursor cursor);
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool ts_tree_cursor_goto_first_child(ref TSTreeCursor cursor);
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool ts_tree_cursor_goto_next_sibling(ref TSTreeCursor cursor);

    [DllImport(Lib)] internal static extern nint ts_query_new(nint language, [MarshalAs(UnmanagedType.LPUTF8Str)] string source, uint length, out uint errorOffset, out int errorType);
    [DllImport(Lib)] internal static extern void ts_query_delete(nint query);
    [DllImport(Lib)] internal static extern nint ts_query_cursor_new();
    [DllImport(Lib)] internal static extern void ts_query_cursor_delete(nint cursor);
    [DllImport(Lib)] internal static extern void ts_query_cursor_exec(nint cursor, nint query, TSNode node);
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool ts_query_cursor_next_match(nint cursor, out TSQueryMatch match);
}
