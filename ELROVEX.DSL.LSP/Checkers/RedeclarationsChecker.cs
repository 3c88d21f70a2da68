/*
 * Finds functions and classes declared more than once across a set of documents. While each
 * document is visited, a per-document context tracks the current namespace and class. Every named
 * declaration is added to dictionaries in one global context that all documents share. Functions
 * are keyed by namespace, class, name and parameter types, and classes by namespace and name.
 * After the visits, FinalizeAnalysis goes through those dictionaries. It reports an error on every
 * declaration whose key has more than one entry, each linked to the other copies, which may sit in
 * other documents.
 */
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.AnalysisUtils;
using ELROVEX.DSL.LSP.Checkers.Abstract;
using ELROVEX.DSL.LSP.Checkers.Codes;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Checkers;

public class RedeclarationsChecker : AbstractMultipleDocumentsVisitorChecker<RedeclarationsChecker.RedeclarationGlobalCheckerContext, RedeclarationsChecker.RedeclarationVisitorContext>
{
    public override Unit VisitNamespaceDecl(Node node, RedeclarationVisitorContext context)
    {
        context.CancellationToken.ThrowIfCancellationRequested();
        var nameNode = node.ChildByFieldName("name");
        if (nameNode.IsPresent())
        {
            // CurrentNamespace is assigned and never restored. Declarations visited after this
            // node in the same document keep this namespace.
            context.CurrentNamespace = nameNode.GetText(context.Code);
        }

        return base.VisitNamespaceDecl(node, context);
    }

    public override Unit VisitFunctionDecl(Node node, RedeclarationVisitorContext context)
    {
        context.CancellationToken.ThrowIfCancellationRequested();
        var nameNode = node.ChildByFieldName("name");
        if (!nameNode.IsPresent())
        {
            return base.VisitFunctionDecl(node, context);
        }
        
        // Parameter types are part of the key. For example, f(int) and f(string) in the same class
        // are separate entries and are not reported.
        var paramsTypes = AnalysisNodeUtils.GetFunctionParametersTypes(node, context.Code).ToArray();
        var funcName = nameNode.GetText(context.Code);
        var funcDescriptor = new FunctionDescriptor(context.CurrentNamespace, context.CurrentClass, funcName, paramsTypes);

        var globalContext = context.GlobalContext;
        // When the key is new, GetValueOrDefault returns a new empty list. The assignment below
        // stores that list; for an existing key it just writes the same list back.
        var funcDecls = globalContext.KnownFunctionsDeclarations.GetValueOrDefault(funcDescriptor, []);
        funcDecls.Add(new DeclarationDescriptor(context.CurrentDocumentUri, nameNode));
        globalContext.KnownFunctionsDeclarations[funcDescriptor] = funcDecls;

        return base.VisitFunctionDecl(node, context);
    }

    public override Unit VisitClassDeclStmnt(Node node, RedeclarationVisitorContext context)
    {
        context.CancellationToken.ThrowIfCancellationRequested();
        var nameNode = node.ChildByFieldName("name");
        if (!nameNode.IsPresent())
        {
            return base.VisitClassDeclStmnt(node, context);
        }

        var globalContext = context.GlobalContext;
        var className = nameNode.Text(context.Code);
        var classDescriptor = new ClassDescriptor(context.CurrentNamespace, className);
        var declDescriptor = new DeclarationDescriptor(context.CurrentDocumentUri, nameNode);
        var classDecls = globalContext.KnownClassesDeclarations.GetValueOrDefault(classDescriptor, []);
        classDecls.Add(declDescriptor);
        globalContext.KnownClassesDeclarations[classDescriptor] = classDecls;
        // CurrentClass is set only while visiting the class body, so methods get keyed under their
        // class. The enclosing class is restored afterwards, so methods after a nested class stay
        // keyed under the outer one.
        var outerClass = context.CurrentClass;
        context.CurrentClass = className;
        base.VisitClassDeclStmnt(node, context);
        context.CurrentClass = outerClass;
        return Unit.Value;
    }

    protected override void FinalizeAnalysis(RedeclarationGlobalCheckerContext globalContext, Dictionary<DocumentUri, List<Diagnostic>> diagnostics)
    {
        var knownFunctionsDecls = globalContext.KnownFunctionsDeclarations;
        var knownClassDecls = globalContext.KnownClassesDeclarations;

        foreach (var (func, funcDecls) in knownFunctionsDecls)
        {
            // Only keys with two or more declarations are reported, and each copy gets its own
            // error. With three copies of one function, there are three errors, each listing the
            // other two as related locations.
            if (funcDecls.Count > 1)
            {
                foreach (var desc in funcDecls)
                {
                    ReportRedeclarationError(desc, DiagnosticCodes.FunctionRedeclaration, funcDecls, DiagnosticsConstants.FunctionRedeclarationRelatedItemMessage, diagnostics, func.FuncName);
                }
            }
        }

        foreach (var (classDesc, classDecls) in knownClassDecls)
        {
            if (classDecls.Count > 1)
            {
                foreach (var desc in classDecls)
                {
                    ReportRedeclarationError(desc, DiagnosticCodes.ClassRedeclaration, classDecls, DiagnosticsConstants.ClassRedeclarationRelatedItemMessage, diagnostics, classDesc.Name);
                }
            }
        }
    }

    protected override RedeclarationVisitorContext GetInitialDocumentContext(DslDocumentDescriptor documentDescriptor, RedeclarationGlobalCheckerContext globalContext)
    {
        return new RedeclarationVisitorContext
        {
            CancellationToken = documentDescriptor.CancellationToken,
            Code = documentDescriptor.Code,
            CurrentDocumentUri = documentDescriptor.Uri,
            GlobalContext = globalContext,
            Diagnostics = []
        };
    }

    protected override RedeclarationGlobalCheckerContext GetInitialGlobalContext()
    {
        return new RedeclarationGlobalCheckerContext();
    }

    private void ReportRedeclarationError(DeclarationDescriptor declaration, DiagnosticCodes code, List<DeclarationDescriptor> relatedDeclarations, string relatedMessage, Dictionary<DocumentUri, List<Diagnostic>> diagnostics, params object[] messageArgs)
    {
        // ReferenceEquals removes only this exact entry from the related list. Record value
        // equality could also match other entries that compare equal.
        var relatedInformation = relatedDeclarations.Where(desc => !ReferenceEquals(desc, declaration)).Select(desc =>
            new DiagnosticRelatedInformation()
            {
                Location = new Location()
                {
                    Range = desc.Node.ToRange(),
                    Uri = desc.Uri
                },
                Message = relatedMessage
            }
        );
        var diagnostic = new Diagnostic()
        {
            Range = declaration.Node.ToRange(),
            Severity = DiagnosticSeverity.Error,
            Message = DiagnosticMessages.Format(code, messageArgs),
            Source = LspServerConstants.ElrovexDslSourceName,
            Code = code.ToString(),
            RelatedInformation = new Container<DiagnosticRelatedInformation>(relatedInformation)
        };

        // The diagnostic is filed under the document that holds this declaration, while its
        // related locations may point into other documents.
        ReportError(declaration.Uri, diagnostic, diagnostics);
    }

    /// <summary>
    /// One instance per document. It carries the scope being visited plus a reference to the shared
    /// global context.
    /// </summary>
    public class RedeclarationVisitorContext : MultiDocumentVisitorContext
    {
        public string CurrentNamespace;
        public string CurrentClass;
        public RedeclarationGlobalCheckerContext GlobalContext;
    }

    public class RedeclarationGlobalCheckerContext
    {
        /// <summary>
        /// These dictionaries collect entries from every document visited with this global context.
        /// They are read only in FinalizeAnalysis.
        /// </summary>
        public readonly Dictionary<FunctionDescriptor, List<DeclarationDescriptor>> KnownFunctionsDeclarations = [];
        public readonly Dictionary<ClassDescriptor, List<DeclarationDescriptor>> KnownClassesDeclarations = [];
    }
    
    public record DeclarationDescriptor(DocumentUri Uri, Node Node);

    public class FunctionDescriptor
    {
        public FunctionDescriptor(string? @namespace, string? parentClassName, string funcName, string[] paramTypes)
        {
            Namespace = @namespace;
            FuncName = funcName;
            ParentClassName = parentClassName;
            ParamTypes = paramTypes;
        }

        public string? Namespace { get; }
        public string FuncName { get; }
        public string? ParentClassName { get; }
        public string[] ParamTypes { get; }

        /// <summary>
        /// Hashing uses only the parameter count, while Equals compares each type in order. Equal
        /// descriptors always have the same count, so the hash stays consistent with Equals. f(int)
        /// and f(string) share a hash but are not equal.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Namespace, ParentClassName, FuncName, ParamTypes.Length);
        }

        public override bool Equals(object obj)
        {
            if (obj is not FunctionDescriptor target)
            {
                return false;
            }

            // Null namespaces or classes are equal to each other, so top-level functions outside
            // any namespace share one scope.
            return Namespace == target.Namespace && ParentClassName == target.ParentClassName && FuncName == target.FuncName && ParamTypes.SequenceEqual(target.ParamTypes);
        }
    }
    
    /// <summary>
    /// Classes have no parameter list, so the same name twice in one namespace is a redeclaration,
    /// whatever their members.
    /// </summary>
    public record ClassDescriptor(string? Namespace, string Name); 
}
