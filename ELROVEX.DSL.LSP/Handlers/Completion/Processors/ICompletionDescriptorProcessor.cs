/*
 * Turns a completion descriptor into items for the single CompletionKind it declares as supported.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace ELROVEX.DSL.LSP.Handlers.Completion.Processors;

public interface ICompletionDescriptorProcessor
{
    CompletionKind SupportedKind { get; }

    List<CompletionItem> Process(CompletionDescriptor descriptor);
}
