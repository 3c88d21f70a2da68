/*
 * Stores document text by URI together with an optional version and hands out document
 * descriptors, either one or all of them. It raises DocumentChanged and DocumentRemoved events
 * carrying the affected URI.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;

namespace ELROVEX.DSL.LSP.Workspace;

public interface IDocumentsStorageService
{
    void UpdateDoc(DocumentUri uri, string content, int? version);
    void ForgetDoc(DocumentUri uri);

    void RemoveDoc(DocumentUri uri);
    DslDocumentDescriptor GetDocumentDescriptor(DocumentUri uri);

    List<DslDocumentDescriptor> GetAllDocumentDescriptors();
    
    event EventHandler<DocumentUri> DocumentChanged;
    
    event EventHandler<DocumentUri> DocumentRemoved;
}
