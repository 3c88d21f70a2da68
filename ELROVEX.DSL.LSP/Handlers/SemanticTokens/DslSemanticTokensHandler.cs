/*
 * Answers full semantic token requests: Tokenize takes the stored document's tree and walks it
 * with TokensVisitor, which pushes each token straight into the builder. Order matters because the
 * builder takes tokens in position order. VisitChildren goes through children left to right, and
 * every override pushes its own node without descending, so no node is pushed twice or out of
 * order. The default legend is used both when registering and when building the document.
 */
using ELROVEX.DSL.LSP.Abstract;
using ELROVEX.DSL.LSP.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using TreeSitter;

namespace ELROVEX.DSL.LSP.Handlers.SemanticTokens;

/// <summary>
/// Highlights the whole document with the default legend by walking its tree in source order, so
/// tokens reach the builder sorted by position.
/// </summary>
public class DslSemanticTokensHandler(IDocumentsStorageService documentsStorageService) : SemanticTokensHandlerBase
{
    /// <summary>
    /// Anonymous nodes of these types are pushed whole; filter is marked as a macro and the others
    /// as keywords.
    /// </summary>
    private static readonly Dictionary<string, SemanticTokenType> KeywordTokens = new()
    {
        { Rules.NamespaceName, SemanticTokenType.Keyword },
        { Rules.ClassName, SemanticTokenType.Keyword },
        { Rules.DefName, SemanticTokenType.Keyword },
        { Rules.ReturnName, SemanticTokenType.Keyword },
        { Rules.DetectName, SemanticTokenType.Keyword },
        { Rules.FilterName, SemanticTokenType.Macro }
    };

    /// <summary>
    /// Only whole-document requests are offered: no deltas and no range requests.
    /// </summary>
    protected override SemanticTokensRegistrationOptions CreateRegistrationOptions(
        SemanticTokensCapability capability, ClientCapabilities clientCapabilities) =>
        new()
        {
            Legend = new SemanticTokensLegend(),
            Full = new SemanticTokensCapabilityRequestFull { Delta = false },
            Range = false
        };

    /// <summary>
    /// The legend is always the default one, also for clients that did not declare the capability
    /// (then no registration options are made).
    /// </summary>
    protected override Task<SemanticTokensDocument> GetSemanticTokensDocument(
        ITextDocumentIdentifierParams @params, CancellationToken cancellationToken) =>
        Task.FromResult(new SemanticTokensDocument(new SemanticTokensLegend()));

    protected override Task Tokenize(SemanticTokensBuilder builder, ITextDocumentIdentifierParams identifier,
        CancellationToken cancellationToken)
    {
        // The tree and text come from the documents storage service, so no parsing happens here.
        var document = documentsStorageService.GetDocumentDescriptor(identifier.TextDocument.Uri);
        new TokensVisitor().Visit(document.CstTree.RootNode(),
            new TokensContext(builder, document.Code, cancellationToken));
        return Task.CompletedTask;
    }

    public record TokensContext(SemanticTokensBuilder Builder, string Code, CancellationToken CancellationToken);

    private class TokensVisitor : BaseDslVisitor<TokensContext>
    {
        /// <summary>
        /// Keywords are anonymous tokens that Visit skips, so they are pushed here, in order with the
        /// named children.
        /// </summary>
        protected override Unit VisitChildren(Node node, TokensContext context)
        {
            // Checked at every node whose children are walked, so a cancelled request stops
            // mid-walk by throwing.
            context.CancellationToken.ThrowIfCancellationRequested();
            foreach (var child in node.Children())
            {
                // A mapped anonymous keyword is pushed first. Otherwise, a base class name node is
                // pushed as one Class token without visiting inside it. Everything else goes to
                // Visit, which reaches the overrides below.
                if (!child.IsNamed() && KeywordTokens.TryGetValue(child.Type(), out var keywordType))
                    Push(context, child, keywordType);
                else if (child.Type() == Rules.BaseClassName)
                    Push(context, child, SemanticTokenType.Class);
                else
                    Visit(child, context);
            }

            return Unit.Value;
        }

        /// <summary>
        /// Pushed as one Namespace token and not descended into, so a name such as a\b gives a
        /// single token.
        /// </summary>
        public override Unit VisitNamespaceName(Node node, TokensContext context)
        {
            Push(context, node, SemanticTokenType.Namespace);
            return Unit.Value;
        }

        public override Unit VisitTypeRef(Node node, TokensContext context)
        {
            Push(context, node, SemanticTokenType.Type);
            return Unit.Value;
        }

        public override Unit VisitEmptyDecl(Node node, TokensContext context)
        {
            Push(context, node, SemanticTokenType.Keyword);
            return Unit.Value;
        }

        public override Unit VisitTaintExpr(Node node, TokensContext context)
        {
            Push(context, node, SemanticTokenType.Keyword, SemanticTokenModifier.Static);
            return Unit.Value;
        }

        /// <summary>
        /// An identifier's kind follows from its parent: declarations, plain uses, or the
        /// vulnerability type and grammar names that Detect and filter take.
        /// </summary>
        public override Unit VisitIdentifier(Node node, TokensContext context)
        {
            // The root has no parent, so the switch matches no case and no token is pushed.
            // Identifiers under any parent type not listed get no token either.
            var parent = node.Parent();
            switch (parent?.Type())
            {
                case Rules.ClassDeclarationName:
                    Push(context, node, SemanticTokenType.Class);
                    break;
                case Rules.FunctionDeclarationName:
                    Push(context, node, SemanticTokenType.Function);
                    break;
                case Rules.TypedParameterName:
                case Rules.UntypedParameterName:
                    Push(context, node, SemanticTokenType.Parameter);
                    break;
                case Rules.ReturnStatementName:
                    Push(context, node, SemanticTokenType.Variable);
                    break;
                // The identifier in the filter's variable field or in Detect's vulnerable_exp
                // field becomes a Variable. Any other identifier directly under a filter or Detect
                // falls to the unguarded cases below and becomes a read-only Parameter.
                case Rules.FilterExpressionName when parent.ChildByFieldName("variable") == node:
                case Rules.DetectStatementName when parent.ChildByFieldName("vulnerable_exp") == node:
                    Push(context, node, SemanticTokenType.Variable);
                    break;
                case Rules.FilterExpressionName:
                case Rules.DetectStatementName:
                    Push(context, node, SemanticTokenType.Parameter, SemanticTokenModifier.Readonly);
                    break;
            }

            return Unit.Value;
        }

        private static void Push(TokensContext context, Node node, SemanticTokenType type,
            params SemanticTokenModifier[] modifiers)
        {
            var start = node.StartPoint();
            // Length comes from the byte offsets: a node at row 3, column 8 spanning offsets 40 to
            // 44 is pushed as (3, 8, 4).
            var length = (int)(node.EndOffset() - node.StartOffset());
            // Tokens cannot span lines, and a missing node has no text to highlight.
            if (length == 0 || start.Row != node.EndPoint().Row) return;
            context.Builder.Push((int)start.Row, (int)start.Column, length, type, modifiers);
        }
    }
}
