/*
 * Walks a Tree-sitter syntax tree of the DSL depth-first and records findings as language-server
 * diagnostics. AbstractDslVisitor declares one method per grammar node kind, and BaseDslVisitor
 * implements them as a traversal. Its Visit matches the node's type string to a handler, each
 * default handler calls VisitChildren, and VisitChildren calls Visit on every child, so control
 * keeps bouncing between Visit and the handlers until leaves are reached. The context objects
 * travel unchanged through every call and carry the source text, a cancellation token, and the
 * shared diagnostics list that visitors append to.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Abstract;

/// <summary>
/// Stands in for "no result" so visitors that return nothing can share the generic visitor type.
/// </summary>
public struct Unit { public static Unit Value; }

/// <summary>
/// Visitor over the Tree-sitter syntax tree with one method per grammar node kind.
/// </summary>
public abstract class AbstractDslVisitor<TResult, TContext>
{
    /// <summary>
    /// Visit is the entry point and dispatcher; the Visit* methods below it each handle a node
    /// whose kind has already been identified.
    /// </summary>
    public abstract TResult Visit(Node node, TContext context);
    public abstract TResult VisitModule(Node node, TContext context);
    public abstract TResult VisitNamespaceDecl(Node node, TContext context);
    public abstract TResult VisitNamespaceName(Node node, TContext context);
    public abstract TResult VisitIdentifier(Node node, TContext context);
    public abstract TResult VisitComment(Node node, TContext context);
    public abstract TResult VisitEmptyDecl(Node node, TContext context);
    public abstract TResult VisitDeclBlock(Node node, TContext context);
    public abstract TResult VisitStatement(Node node, TContext context);
    public abstract TResult VisitSimpleStmnt(Node node, TContext context);
    public abstract TResult VisitDetectStmnt(Node node, TContext context);
    public abstract TResult VisitReturnStmnt(Node node, TContext context);
    public abstract TResult VisitDeclStmnt(Node node, TContext context);
    public abstract TResult VisitClassDeclStmnt(Node node, TContext context);
    public abstract TResult VisitClassBase(Node node, TContext context);
    public abstract TResult VisitBaseClass(Node node, TContext context);
    public abstract TResult VisitFunctionDecl(Node node, TContext context);
    public abstract TResult VisitParameters(Node node, TContext context);
    public abstract TResult VisitParameter(Node node, TContext context);
    public abstract TResult VisitTypedParameter(Node node, TContext context);
    public abstract TResult VisitUntypedParameter(Node node, TContext context);
    public abstract TResult VisitFuncBody(Node node, TContext context);
    public abstract TResult VisitTypeRef(Node node, TContext context);
    public abstract TResult VisitExpression(Node node, TContext context);
    public abstract TResult VisitTaintExpr(Node node, TContext context);
    public abstract TResult VisitFilter(Node node, TContext context);
    public abstract TResult VisitError(Node node, TContext context);
}

/// <summary>
/// Walks the whole tree by default: every Visit* override only visits children, so subclasses
/// override just the node kinds they handle.
/// </summary>
public abstract class BaseDslVisitor<TContext> : AbstractDslVisitor<Unit, TContext>
{
    /// <summary>
    /// For a tree module → namespace_declaration → namespace_name → identifier, the calls run
    /// Visit(module), VisitModule, VisitChildren, Visit(namespace_declaration), VisitNamespaceDecl,
    /// and so on down the chain. Each level adds stack frames, so recursion depth grows with tree
    /// depth.
    /// </summary>
    public override Unit Visit(Node node, TContext context)
    {
        // A null child or root ends this branch quietly, matching how VisitChildren treats null.
        if (node == null) return Unit.Value;

        // Dispatch goes by the grammar's node type names; a type not listed here is skipped along
        // with its whole subtree.
        switch (node.Type())
        {
            case "module":
                VisitModule(node, context);
                break;
            case "identifier":
                VisitIdentifier(node, context);
                break;
            case "comment":
                VisitComment(node, context);
                break;
            case "taint_expression":
                VisitTaintExpr(node, context);
                break;
            case "empty_declaration":
                VisitEmptyDecl(node, context);
                break;
            case "namespace_declaration":
                VisitNamespaceDecl(node, context);
                break;
            case "namespace_name":
                VisitNamespaceName(node, context);
                break;
            case "declarations_block":
                VisitDeclBlock(node, context);
                break;
            case "statement":
                VisitStatement(node, context);
                break;
            case "simple_statement":
                VisitSimpleStmnt(node, context);
                break;
            case "detect_statement":
                VisitDetectStmnt(node, context);
                break;
            case "return_statement":
                VisitReturnStmnt(node, context);
                break;
            case "expression":
                VisitExpression(node, context);
                break;
            case "filter_expression":
                VisitFilter(node, context);
                break;
            case "declaration_statement":
                VisitDeclStmnt(node, context);
                break;
            case "class_declaration":
                VisitClassDeclStmnt(node, context);
                break;
            case "bases":
                VisitClassBase(node, context);
                break;
            case "base_class":
                VisitBaseClass(node, context);
                break;
            case "function_declaration":
                VisitFunctionDecl(node, context);
                break;
            case "type_reference":
                VisitTypeRef(node, context);
                break;
            case "parameters":
                VisitParameters(node, context);
                break;
            case "typed_parameter":
                VisitTypedParameter(node, context);
                break;
            case "untyped_parameter":
                VisitUntypedParameter(node, context);
                break;
            // "block" nodes share the declarations-block handler.
            case "block":
                VisitDeclBlock(node, context);
                break;
            // Tree-sitter error nodes are still walked, so partial code keeps being visited.
            case "ERROR":
                VisitError(node, context);
                break;
        }

        // Handler results are discarded and Unit.Value is returned whatever the node type. Any
        // output of a pass therefore has to go through the context, such as its Diagnostics list,
        // rather than through return values.
        return Unit.Value;
    }

    /// <summary>
    /// An override in a subclass replaces this child walk. It must call VisitChildren or the base
    /// method itself, or the whole subtree under that node kind is no longer visited.
    /// </summary>
    public override Unit VisitModule(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitNamespaceDecl(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitNamespaceName(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    /// <summary>
    /// Identifier and comment nodes are usually leaves, so this loop normally runs zero times. It
    /// still descends if the node has children.
    /// </summary>
    public override Unit VisitIdentifier(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitComment(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitEmptyDecl(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    /// <summary>
    /// Both "declarations_block" and "block" nodes arrive here, so overriding this method changes
    /// handling for both kinds at once.
    /// </summary>
    public override Unit VisitDeclBlock(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitStatement(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitSimpleStmnt(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitDetectStmnt(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitReturnStmnt(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitDeclStmnt(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitClassDeclStmnt(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitClassBase(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitBaseClass(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitFunctionDecl(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitParameters(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitParameter(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitTypedParameter(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitUntypedParameter(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitFuncBody(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitTypeRef(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitExpression(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitTaintExpr(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    public override Unit VisitFilter(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    /// <summary>
    /// Error subtrees can mix valid and broken fragments. Walking them lets handlers for the
    /// recognised node kinds inside still run on code that does not fully parse.
    /// </summary>
    public override Unit VisitError(Node node, TContext context)
    {
        VisitChildren(node, context);
        return Unit.Value;
    }

    /// <summary>
    /// A null node yields no children instead of throwing.
    /// </summary>
    protected virtual Unit VisitChildren(Node node, TContext context)
    {
        // The empty collection expression makes the loop run zero times when the node is null.
        var children = node?.Children() ?? [];
        foreach (var child in children)
        {
            // Each child goes back through Visit rather than straight to a handler, so a subclass
            // that overrides Visit intercepts every node in the tree, not just the root.
            Visit(child, context);
        }
        return Unit.Value;
    }
}

/// <summary>
/// Shared state for a visitor pass; visitors add their findings to Diagnostics.
/// </summary>
public class BasicVisitorContext : IDiagnosticContext
{
    /// <summary>
    /// Being required, these must be set in the object initializer, or construction fails to
    /// compile.
    /// </summary>
    public required CancellationToken CancellationToken { get; init; }
    public required string Code { get; init; }
    /// <summary>
    /// The list is shared by reference. Every visitor run with the same context adds to the same
    /// list, and the setter lets a caller swap in a fresh list between passes.
    /// </summary>
    public required List<Diagnostic> Diagnostics { get; set; }
}

/// <summary>
/// Adds the URI of the document being visited for passes that handle several documents.
/// </summary>
public abstract class MultiDocumentVisitorContext : BasicVisitorContext, IDocumentDiagnosticContext
{
    /// <summary>
    /// The setter lets one context be repointed to each document in turn, so diagnostics added
    /// afterwards can be tied to the current URI.
    /// </summary>
    public required DocumentUri CurrentDocumentUri { get; set; }
}
