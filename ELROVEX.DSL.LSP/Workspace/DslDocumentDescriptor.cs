/*
 * A snapshot of one document version: its source, parsed tree and version, plus the tokens that
 * signal when this snapshot or its generation is superseded.
 */
using System.Threading;
using OmniSharp.Extensions.LanguageServer.Protocol;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Workspace;

public class DslDocumentDescriptor
{
    public required DocumentUri Uri { get; set; }
    public required string Code { get; init; }
    public required Tree CstTree { get; init; }
    public required CancellationTokenSource CancellationTokenSource { get; init; }
    public required int? Version { get; init; }
    public CancellationToken CancellationToken => CancellationTokenSource.Token;
    public CancellationToken GenerationCancellationToken { get; init; }
}
