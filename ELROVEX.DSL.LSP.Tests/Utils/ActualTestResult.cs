/*
 * Rebuilds source text with marked ranges written inline in the {|name:...|} markup of OmniSharp
 * test content, so results can be compared as text with an expected file. Callers add zero-based
 * ranges with AddMarker and then call FormatString. FormatString walks the normalized source line
 * by line and character by character and emits openers and closers where the ranges start and end.
 */
using System.Text;

using OmniSharp.Extensions.LanguageProtocol.Testing;

namespace ELROVEX.DSL.LSP.Tests.Utils;

public class ActualTestResult
{
    private readonly List<Marker> _markers;
    private readonly string _sources;

    public ActualTestResult(string sources)
    {
        _markers = new List<Marker>();
        _sources = TestSourceHelpers.NormalizeLineEndings(sources);
    }

    public void AddMarker(string name, int line, int column, int endLine, int endColumn)
    {
        _markers.Add(new(name, line, column, endLine, endColumn));
    }
    
    public string FormatString()
    {
        var result = new StringBuilder();

        var lines = _sources.Split('\n');

        var currLineIdx = 0;
        while (currLineIdx < lines.Length)
        {
            // Each line collects fresh lists of markers that start or end on it, so a range
            // spanning lines opens on its start line and closes on its end line. For "code" with a
            // marker a at (0,1)-(0,3), the output is "c{|a:od|}e".
            var startingMarkers = _markers.Where(m => m.StartLine == currLineIdx).ToList();
            var endingMarkers = _markers.Where(m => m.EndLine == currLineIdx).ToList();

            var currLine = lines[currLineIdx];
            var currColIdx = 0;
            while (currColIdx < currLine.Length)
            {
                // Closers are written before openers at the same column, so a range ending where
                // another starts renders as "|}{|b:"; an empty range is closed right after its
                // opener, as "{|b:|}".
                var markersEndsHere = endingMarkers.Where(marker => marker.EndCol == currColIdx && !startingMarkers.Contains(marker)).ToList();
                endingMarkers.RemoveAll(m => markersEndsHere.Contains(m));
                foreach (var _ in markersEndsHere)
                {
                    result.Append("|}");
                }

                var markersStartHere = startingMarkers.Where(marker => marker.StartCol == currColIdx).ToList();
                startingMarkers.RemoveAll(m => markersStartHere.Contains(m));
                foreach (var marker in markersStartHere)
                {
                      result.Append($"{{|{marker.Name}:");  
                      if (marker.EndLine == currLineIdx && marker.EndCol == currColIdx && endingMarkers.Remove(marker)) result.Append("|}");
                }
                
                result.Append(currLine[currColIdx]);

                currColIdx++;
            }

            // Markers at or past the line's length are written after its last character, openers
            // before closers.
            foreach (var marker in startingMarkers)
            {
                result.Append($"{{|{marker.Name}:");    
            }
            foreach (var marker in endingMarkers)
            {
                result.Append("|}");
            }

            result.AppendLine();
            currLineIdx++;
        }

        return result.ToString();
    }
    
    /// <summary>
    /// As a record, Marker compares by value, so Contains and Remove match equal fields rather than
    /// the same instance.
    /// </summary>
    private record Marker (string Name, int StartLine, int StartCol, int EndLine, int EndCol);
}
