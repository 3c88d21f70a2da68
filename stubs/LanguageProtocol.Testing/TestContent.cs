// Stand-in for OmniSharp.Extensions.LanguageProtocol.Testing's TestContent, written for this
// project: parses test markup into plain code, an optional cursor index and named spans.
//   $$          the index (at most one)
//   [|text|]    an unnamed span, kept under the name ""
//   {|name:text|} a named span (name: letters, digits, '_'); a "{|" not followed by "name:"
//               opens an unnamed span that "|}" closes
// Spans may nest. Positions are LSP line/character (UTF-16) in the code with the markup removed;
// "\n", "\r\n" and a lone "\r" each end a line. The code keeps its original line endings.
using System.Collections.Immutable;
using System.Text;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace OmniSharp.Extensions.LanguageProtocol.Testing;

public sealed class TestContent
{
    // Read by reflection in the tests (Utils/TestContentUtils.cs): keep the name and type.
    private readonly ImmutableDictionary<string, ImmutableList<Range>> _spans;
    private readonly Position? _index;

    private TestContent(string code, Position? index, ImmutableDictionary<string, ImmutableList<Range>> spans)
    {
        Code = code;
        _index = index;
        _spans = spans;
    }

    public string Code { get; }

    public bool HasIndex => _index != null;

    public Position GetPositionAtIndex() =>
        _index ?? throw new InvalidOperationException("The test markup has no $$ index.");

    public IEnumerable<Range> GetRanges(string name) =>
        _spans.TryGetValue(name, out var ranges) ? ranges : ImmutableList<Range>.Empty;

    public static TestContent Parse(string markup)
    {
        var code = new StringBuilder(markup.Length);
        int line = 0, character = 0;
        Position? index = null;
        var open = new Stack<(string Name, Position Start, char Closer)>();
        var spans = new Dictionary<string, ImmutableList<Range>.Builder>();

        var i = 0;
        while (i < markup.Length)
        {
            var rest = markup.AsSpan(i);
            if (rest.StartsWith("$$"))
            {
                if (index != null) throw new ArgumentException($"Second $$ index at offset {i}.", nameof(markup));
                index = new Position(line, character);
                i += 2;
            }
            else if (rest.StartsWith("[|"))
            {
                open.Push(("", new Position(line, character), ']'));
                i += 2;
            }
            else if (rest.StartsWith("{|"))
            {
                var name = SpanNameAt(markup, i + 2);
                open.Push((name ?? "", new Position(line, character), '}'));
                i += 2 + (name == null ? 0 : name.Length + 1);
            }
            else if (rest.StartsWith("|]") || rest.StartsWith("|}"))
            {
                if (open.Count == 0 || open.Peek().Closer != rest[1])
                    throw new ArgumentException($"Unmatched \"{rest[..2]}\" at offset {i}.", nameof(markup));
                var (name, start, _) = open.Pop();
                if (!spans.TryGetValue(name, out var list)) spans[name] = list = ImmutableList.CreateBuilder<Range>();
                list.Add(new Range(start, new Position(line, character)));
                i += 2;
            }
            else
            {
                var c = markup[i++];
                code.Append(c);
                if (c == '\n' || (c == '\r' && (i == markup.Length || markup[i] != '\n'))) { line++; character = 0; }
                else if (c != '\r') character++;
            }
        }

        if (open.Count > 0)
            throw new ArgumentException($"Span \"{open.Peek().Name}\" opened at {open.Peek().Start} is never closed.", nameof(markup));

        return new TestContent(code.ToString(), index,
            spans.ToImmutableDictionary(kv => kv.Key, kv => kv.Value.ToImmutable()));
    }

    /// <summary>The name of "{|name:" whose name starts at <paramref name="start"/>, or null.</summary>
    private static string? SpanNameAt(string markup, int start)
    {
        var end = start;
        while (end < markup.Length && (char.IsAsciiLetterOrDigit(markup[end]) || markup[end] == '_')) end++;
        return end > start && end < markup.Length && markup[end] == ':' ? markup[start..end] : null;
    }
}
