/*
 * Checks the server's semantic tokens against an inline sample written with {|name:text|} markup,
 * whose ranges are looked up by name through GetRanges. Nested markup lets one range carry both a
 * token type and a modifier. Test opens the sample's plain code under DocumentUri and requests
 * full semantic tokens. Assert then decodes the relative encoding and maps type and modifier
 * indices through a default SemanticTokensLegend, so it relies on the server indexing against that
 * same ordering. Only returned tokens are checked; markup with no matching token does not fail the
 * test.
 */
using FluentAssertions;
using ELROVEX.DSL.LSP.Tests.Abstract;
using ELROVEX.DSL.LSP.Tests.Utils;

using OmniSharp.Extensions.LanguageProtocol.Testing;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

using Xunit;

namespace ELROVEX.DSL.LSP.Tests.Highlighting;

using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

public class HighlightingTests : AbstractElrovexLspTest
{
  [Fact]
  public async Task Test()
  {
    var testContent = TestContent.Parse($$"""
{|keyword:namespace|} {|namespace:test\name\space|}:
    {|keyword:class|} {|class:Class|}({|class:Base1|}, {|class:Base2|}):
        {|keyword:def|} {|function:func1|}({|type:int|} {|parameter:param|}, {|parameter:typeless|}):
            {|keyword:pass|}
        {|keyword:def|} {|type:int|} {|function:func2|}({|parameter:typeless|}):
            {|keyword:return|} {|static:{|keyword:Taint|}|}
{|keyword:namespace|}:
    {|keyword:class|} {|class:C|}:
        {|keyword:def|} {|function:test|}({|parameter:arg|}):
            {|keyword:return|} {|variable:arg|}.{|macro:filter|}({|readonly:{|parameter:FileName|}|})
    {|keyword:def|} {|function:tar|}({|parameter:param|}):
        {|keyword:return|} {|variable:param|}
""");

    var content = testContent.Code;
    var (client, _) = await InitializeAsync();
    client.DidOpenTextDocument(new DidOpenTextDocumentParams
    {
      TextDocument = new TextDocumentItem
      {
        LanguageId = "dsl",
        Text = content,
        Uri = DocumentUri
      }
    });

    var response = await client.RequestSemanticTokensFull(new SemanticTokensParams
                   {
                     TextDocument = new TextDocumentIdentifier
                     {
                       Uri = DocumentUri
                     }
                   }, TestContext.Current.CancellationToken);
    
    Assert(testContent, response);
  }

  /// <summary>
  /// Each decoded token must fall inside the markup ranges for its lowercased type name and for
  /// each of its modifier names, or the assertion fails.
  /// </summary>
  private void Assert(TestContent testContent, SemanticTokens response)
  {
    var data = response.Data;
    var n = 0;
    var legend = new SemanticTokensLegend();
    var legendTokenModifiers = legend.TokenModifiers.ToArray();
    var legendTokenTypes = legend.TokenTypes.ToArray();

    // line and startChar hold the previous token's absolute position, because each token is
    // encoded relative to the one before it.
    var line = 0;
    var startChar = 0;
    // Per LSP, every token takes five integers: line delta, start delta, length, type index and
    // modifier bit set.
    while (n * 5 < data.Length)
    {
      var deltaLine = data[5 * n];
      var deltaStart = data[5 * n + 1];
      var len = data[5 * n + 2];
      var tokenType = data[5 * n + 3];
      var tokenModifier = data[5 * n + 4];
      var tokenLine = line + deltaLine;
      var tokenStartChar = deltaLine == 0
                             ? startChar + deltaStart
                             : deltaStart;
      // Tokens are treated as single-line, so the end is the start character plus the length.
      var tokenEndLine = tokenLine;
      var tokenEndChar = tokenStartChar + len;

      startChar = tokenStartChar;
      line = tokenLine;

      // The legend's names are lowercased to match the markup names, such as "keyword" or
      // "parameter".
      var legendTokenType = legendTokenTypes[tokenType].ToString()
                                                       .ToLowerInvariant();
      var rangeFromTokenType = new Range(tokenLine,
                                         tokenStartChar,
                                         tokenEndLine,
                                         tokenEndChar);

      testContent.GetRanges(legendTokenType)
                 .Should()
                 .Contain(rangeFromTokenType,
                          $"error while token of type {legendTokenType} validation");

      // Each set bit in the modifier value is an index into the legend's modifier list, as with
      // "static" or "readonly" in the sample.
      var legendTokenModifierTypes = DecodeFlags(tokenModifier)
                                    .Select(f => legendTokenModifiers[f]
                                                .ToString()
                                                .ToLowerInvariant());

      foreach (var legendTokenModifierType in legendTokenModifierTypes)
      {
        testContent.GetRanges(legendTokenModifierType)
                   .Should()
                   .Contain(rangeFromTokenType,
                            $"error while token modifier of type {legendTokenModifierType} validation");
      }

      n++;
    }
  }

  /// <summary>
  /// Returns the indices of the set bits in ascending order, so 5 (binary 101) yields [0, 2]. Bit
  /// 31 works as well, because the mask equality holds even though 1 &lt;&lt; 31 is negative.
  /// </summary>
  private List<int> DecodeFlags(int original)
  {
    const int len = 32;

    var res = new List<int>();
    for (var i = 0; i < len; i++)
    {
      var mask = 1 << i;
      if ((original & mask) == mask)
      {
        res.Add(i);
      }
    }

    return res;
  }
}
