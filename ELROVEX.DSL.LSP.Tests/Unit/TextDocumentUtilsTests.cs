/*
 * Unit tests pin down how TextDocumentUtils maps an LSP Position (zero-based line, then character)
 * to a character offset in a string, and how it extracts a single line. Out-of-range input gives
 * -1 from GetOffsetByPosition and null from GetTextLine instead of an exception. Line breaks may
 * be "\n" or "\r\n". Offsets count every character, including '\r', while the returned lines leave
 * the break characters out.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

using ELROVEX.DSL.LSP.AnalysisUtils;

namespace ELROVEX.DSL.LSP.Tests.Unit;

public class TextDocumentUtilsTests
{
    [Fact]
    public void GetOffsetByPosition_InvalidLine_MinusOneReturned()
    {
        // Given
        const string text = "code";
        // Position takes (line, character), so this is line -1 at column 0.
        var position = new Position(-1, 0);
        
        // When
        var offset = TextDocumentUtils.GetOffsetByPosition(text, position);
        
        // Then
        offset.Should().Be(-1);
    }  
    
    [Fact]
    public void GetOffsetByPosition_InvalidCharacter_MinusOneReturned()
    {
        // Given
        const string text = "code";
        var position = new Position(0, -1);
        
        // When
        var offset = TextDocumentUtils.GetOffsetByPosition(text, position);
        
        // Then
        offset.Should().Be(-1);
    }
    
    [Fact]
    public void GetOffsetByPosition_OffsetIsGreatThanTextLen_MinusOneReturned()
    {
        // Given
        const string text = "code";
        var position = new Position(10, 0);
        
        // When
        var offset = TextDocumentUtils.GetOffsetByPosition(text, position);
        
        // Then
        offset.Should().Be(-1);
    }
    
    [Fact]
    public void GetOffsetByPosition_ZeroLineZeroChar_RightOffser()
    {
        // Given
        const string text = "code";
        var position = new Position(0, 0);
        
        // When
        var offset = TextDocumentUtils.GetOffsetByPosition(text, position);
        
        // Then
        offset.Should().Be(0);
    }
    
    [Fact]
    public void GetOffsetByPosition_ZeroLineNonZeroChar_RightOffser()
    {
        // Given
        const string text = "code";
        var position = new Position(0, 3);
        
        // When
        var offset = TextDocumentUtils.GetOffsetByPosition(text, position);
        
        // Then
        offset.Should().Be(3);
    }
    
    [Fact]
    public void GetOffsetByPosition_NonZeroLineNonZeroChar_RightOffser()
    {
        // Given
        const string text = "code1\ncode2";
        var position = new Position(1, 3);
        
        // When
        var offset = TextDocumentUtils.GetOffsetByPosition(text, position);
        
        // Then
        offset.Should().Be(9);
    }
    
    [Fact]
    public void GetOffsetByPosition_CarriageRetCharacter_RightOffser()
    {
        // Given
        const string text = "code1\r\ncode2\r\ncode3\r\n";
        var position = new Position(2, 3);
        
        // When
        var offset = TextDocumentUtils.GetOffsetByPosition(text, position);
        
        // Then
        offset.Should().Be(17);
    }
    
    [Fact]
    public void GetTextLine_LineLessThanZero_NullReturned()
    {
        // When
        var result = TextDocumentUtils.GetTextLine("text", -1);
        
        // Then
        result.Should().BeNull();
    }
    
    [Fact]
    public void GetTextLine_LineMoreThanLinesInText_NullReturned()
    {
        // When
        var result = TextDocumentUtils.GetTextLine("text", 1);
        
        // Then
        result.Should().BeNull();
    }
    
    [Fact]
    public void GetTextLine_EverythingIsOk_RightLineReturned()
    {
        // Given
        const string text = "line0\nline1\nline2";
        
        // When
        var line0 = TextDocumentUtils.GetTextLine(text, 0);
        var line1 = TextDocumentUtils.GetTextLine(text, 1);
        var line2 = TextDocumentUtils.GetTextLine(text, 2);
        
        // Then
        line0.Should().Be("line0");
        line1.Should().Be("line1");
        line2.Should().Be("line2");
    }    
    
    [Fact]
    public void GetTextLine_CarriageReturn_RightLineReturned()
    {
        // Given
        const string text = "line0\r\nline1\r\nline2";
        
        // When
        var line0 = TextDocumentUtils.GetTextLine(text, 0);
        // The '\r' before each '\n' must be stripped so that each line equals its text alone.
        var line1 = TextDocumentUtils.GetTextLine(text, 1);
        var line2 = TextDocumentUtils.GetTextLine(text, 2);
        
        // Then
        line0.Should().Be("line0");
        line1.Should().Be("line1");
        line2.Should().Be("line2");
    }
    
    [Fact]
    public void GetTextLine_EmptyTextAndZeroLine_NullReturned()
    {
        // When
        var result = TextDocumentUtils.GetTextLine(string.Empty, 0);
        
        // Then
        result.Should().Be(null);
    }
    
    [Fact]
    public void GetTextLine_EmptyTextAndNonExistingLine_NullReturned()
    {
        // When
        var result = TextDocumentUtils.GetTextLine(string.Empty, 1);
        
        // Then
        result.Should().Be(null);
    }
}
