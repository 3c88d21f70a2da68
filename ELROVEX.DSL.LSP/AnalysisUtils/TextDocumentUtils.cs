/*
 * Line and offset helpers for completion analysis: mapping positions to offsets, splitting on
 * CRLF, CR or LF, measuring leading whitespace and testing whether a prefix could still become a
 * keyword. Each of the three line endings counts as one break.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.AnalysisUtils;

/// <summary>
/// Provides methods for converting LSP positions to string offsets and vice versa.
/// </summary>
public static class TextDocumentUtils
{
    /// <summary>
    /// Converts a Position to a string offset.
    /// </summary>
    /// <param name="text">Text in which to find the offset.</param>
    /// <param name="position">Position in the specified text.</param>
    public static int GetOffsetByPosition(ReadOnlySpan<char> text, Position position)
    {
        // Negative coordinates return -1, and so does a position past the text end or past the end
        // of its line, since the scan never reaches that pair.
        if (position.Line < 0 || position.Character < 0)
        {
            return -1;
        }

        int currentLine = 0;
        int currentCharacter = 0;

        for (int i = 0; i < text.Length; i++)
        {
            // Checked before the character is consumed, so a position at a line's end returns the
            // index of its line break.
            if (currentLine == position.Line && currentCharacter == position.Character)
            {
                return i;
            }

            var ch = text[i];
            if (ch == '\n')
            {
                currentLine++;
                currentCharacter = 0;
            }
            else if (ch == '\r')
            {
                // A CRLF pair is consumed as one break so the line count matches GetLines.
                if (i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }

                currentLine++;
                currentCharacter = 0;
            }
            else
            {
                currentCharacter++;
            }
        }

        // Handles a position just after the last character, which the loop cannot reach.
        if (currentLine == position.Line && currentCharacter == position.Character)
        {
            return text.Length;
        }

        return -1;
    }

    /// <summary>
    /// Converts a Position to a string offset.
    /// </summary>
    /// <remarks>Equivalent to <see cref="GetOffsetByPosition(ReadOnlySpan{char}, Position)"/>.</remarks>
    /// <param name="text">Text in which to find the offset.</param>
    /// <param name="position">Position in the specified text.</param>
    public static int GetOffsetByPosition(string text, Position position)
    {
        ArgumentNullException.ThrowIfNull(text);

        return GetOffsetByPosition(text.AsSpan(), position);
    }

    public static string? GetTextLine(string? text, int lineNumber)
    {
        if (string.IsNullOrEmpty(text))
            return null;
            
        var lines = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        
        if (lineNumber < 0 || lineNumber >= lines.Length)
            return null;
            
        return lines[lineNumber];
    }

    public static (int CurrentLine, string LineText, string Prefix) GetLineInfoAtOffset(string text, uint offset)
    {
        var lines = GetLines(text);
        
        var position = OffsetToPosition(text, (int)offset);
        
        if (position.Line < 0 || position.Line >= lines.Length)
            return (-1, "", "");
    
        var lineText = lines[position.Line];
        // For "    return x" and character 10 the prefix is "return".
        var prefix = lineText.Substring(0, Math.Min(position.Character, lineText.Length)).TrimStart();
        
        return (position.Line, lineText, prefix);
    }
    
    public static string[] GetLines(string text)
    {
        return text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
    }
    
    /// <summary>
    /// A tab counts as one, the same as a space.
    /// </summary>
    public static int GetIndentationLevel(string line)
    {
        return line.Length - line.TrimStart().Length;
    }

    private static Position OffsetToPosition(string text, int offset)
    {
        if (offset < 0 || offset > text.Length)
        {
            return new Position(0, 0);
        }

        string[] lines = GetLines(text);
        int currentOffset = 0;

        for (int i = 0; i < lines.Length; i++)
        {
            int lineLength = lines[i].Length;
            int lineEndingLength = GetLineEndingLength(text, currentOffset + lineLength);

            if (currentOffset + lineLength >= offset)
            {
                return new Position(i, offset - currentOffset);
            }

            currentOffset += lineLength + lineEndingLength;
        }

        return new Position(lines.Length - 1, lines[lines.Length - 1].Length);
    }
    
    /// <summary>
    /// Returns 2 for CRLF, 1 for a lone CR or LF, and 0 at the end of text or for any other
    /// character.
    /// </summary>
    private static int GetLineEndingLength(string text, int position)
    {
        if (position >= text.Length)
            return 0;

        if (text[position] == '\r' && position + 1 < text.Length && text[position + 1] == '\n')
            return 2;

        if (text[position] == '\n' || text[position] == '\r')
            return 1;

        return 0;
    }

    /// <summary>
    /// True when some keyword starts with the prefix, ignoring case: "RE" matches "return",
    /// "returns" matches nothing, and an empty prefix matches every keyword.
    /// </summary>
    public static bool CouldBeKeyword(string prefix, params string[] keywords)
    {
        return keywords.Any(keyword => 
            keyword.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
            !(keyword.Length < prefix.Length));
    }
}
