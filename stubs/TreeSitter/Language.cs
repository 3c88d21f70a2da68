// Stands in for the Tree-sitter .NET binding: a small replacement written for this project,
// P/Invoke over Debian's libtree-sitter (0.20.7).
namespace TreeSitter;

/// <summary>
/// Wraps a grammar's static TSLanguage pointer, as returned by its tree_sitter_NAME() function.
/// Languages are never freed.
/// </summary>
public class Language
{
    internal nint Handle { get; }

    public Language(nint handle)
    {
        if (handle == 0) throw new ArgumentException("The TSLanguage pointer is null.", nameof(handle));
        Handle = handle;
    }
}
