/*
 * Exposes the native grammar as a Language: CreateLanguage builds a private subclass whose base
 * constructor receives the pointer from the native entry point.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace TreeSitter.NET.ElrovexDsl;

public class JSADSL
{
    /// <summary>
    /// Bound by P/Invoke to the library's exported function, returning the grammar pointer as a
    /// native-sized integer.
    /// </summary>
    [DllImport("tree-sitter-jsadsl", EntryPoint = "tree_sitter_jsadsl", CallingConvention = CallingConvention.Cdecl)]
    static extern nint tree_sitter_jsadsl();

    public static Language CreateLanguage() { return new JSADSLanguage(); }

    private class JSADSLanguage : Language
    {
        public JSADSLanguage() : base(tree_sitter_jsadsl()) { }
    }
}
