/*
 * Extension methods convert between zero-based positions and offsets in a DslDocumentDescriptor's
 * Code. They split only on '\n' and count each line as its length plus one, so a '\r' before the
 * break stays part of the line.
 */
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.AnalysisUtils;

public static class DocumentDescriptorUtils
{
    public static Position OffsetToPosition(this DslDocumentDescriptor document, uint offset)
    {
        var lines = document.Code.Split('\n');
        uint currentPos = 0;

        for (int line = 0; line < lines.Length; line++)
        {
            var lineLength = (uint)(lines[line].Length + 1);
            
            if (currentPos + lineLength > offset)
            {
                return new Position(line, (int)(offset - currentPos));
            }

            currentPos += lineLength;
        }

        return new Position(lines.Length - 1, lines[lines.Length - 1].Length);
    }

    public static uint PositionToOffset(this DslDocumentDescriptor document, Position position)
    {
        var lines = document.Code.Split('\n');
        uint offset = 0;

        for (int line = 0; line < position.Line && line < lines.Length; line++)
        {
            offset += (uint)(lines[line].Length + 1);
        }

        if (position.Line < lines.Length)
        {
            offset += (uint)Math.Min(position.Character, lines[position.Line].Length);
        }

        return offset;
    }
}
