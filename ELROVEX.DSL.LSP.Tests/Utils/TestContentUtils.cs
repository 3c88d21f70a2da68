/*
 * Extension helpers over OmniSharp's TestContent: one counts its marked ranges and one reads an
 * optional JSON meta header from the first line of its code.
 */
using System.Reflection;
using System.Text.Json;

using OmniSharp.Extensions.LanguageProtocol.Testing;

using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace ELROVEX.DSL.LSP.Tests.Utils;

public static class TestContentUtils
{
    public static int GetRangesCount(this TestContent testContent)
    {
        // Reads the private "_spans" field by reflection and sums the ranges over every marker
        // name.
        var spansField = typeof(TestContent).GetField("_spans", BindingFlags.Instance | BindingFlags.NonPublic);
        var spans = (System.Collections.Immutable.ImmutableDictionary<string, System.Collections.Immutable.ImmutableList<Range>>)spansField.GetValue(testContent);

        return spans.Sum(v => v.Value.Count);
    }

    public static TestContentMeta GetMeta(this TestContent testContent)
    {
        // A header such as "# meta: {...}" matches case-insensitively with any spacing between
        // tokens. Only the rest of the first line is parsed as JSON, and a missing token gives
        // null.
        var metaJson = testContent.Code
            .WithoutPrefixTokenOrNull("#")
            ?.WithoutPrefixTokenOrNull("meta")
            ?.WithoutPrefixTokenOrNull(":")
            ?.Split("\n")
            .First();

        if (metaJson == null)
        {
            return null;
        }

        return JsonSerializer.Deserialize<TestContentMeta>(metaJson);
    }

    private static string WithoutPrefixTokenOrNull(this string text, string token)
    {
        if (!text.StartsWith(token, StringComparison.InvariantCultureIgnoreCase))
        {
            return null;
        }

        return text[token.Length..].TrimStart();
    }
}
