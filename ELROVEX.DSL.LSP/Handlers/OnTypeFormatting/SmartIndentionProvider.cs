using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace ELROVEX.DSL.LSP.Handlers.OnTypeFormatting;

/// <summary>
/// After Enter on a header line that ends with ":" (namespace, class or def), indents the new line
/// by one level at the cursor; anywhere else it gives no edit (null).
/// </summary>
public class SmartIndentionProvider(IDocumentsStorageService documentsStorageService) : ISmartIndentionProvider
{
    public TextEdit GetSmartIndentIfNeeded(DocumentUri uri, Position position, FormattingOptions? options,
        CancellationToken cancellationToken)
    {
        var code = documentsStorageService.GetDocumentDescriptor(uri).Code;
        var previousLine = TextDocumentUtils.GetTextLine(code, position.Line - 1);
        if (previousLine is null || !previousLine.TrimEnd().EndsWith(':')) return null!;

        // Without options the client's defaults are unknown, so four spaces are used.
        var indent = options is null || options.InsertSpaces ? new string(' ', options?.TabSize ?? 4) : "\t";
        return new TextEdit { Range = new Range(position, position), NewText = indent };
    }
}
