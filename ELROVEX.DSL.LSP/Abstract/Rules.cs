
/*
 * Holds the node type names of the grammar's rules and its keyword tokens as constants. Code can
 * then compare a tree node's type against a named value instead of a repeated string literal. Each
 * value must match the grammar spelling exactly.
 */
namespace ELROVEX.DSL.LSP.Abstract;

public static class Rules
{
    public const string ModuleName = "module";
    
    public const string IdentifierName = "identifier";

    public const string CommentName = "comment";

    public const string TaintExpressionName = "taint_expression";

    public const string EmptyDeclarationName = "empty_declaration";

    public const string NamespaceDeclarationName = "namespace_declaration";

    public const string NamespaceNameName = "namespace_name";

    public const string DeclarationsBlockName = "declarations_block";

    public const string StatementName = "statement";
    
    public const string SimpleStatementName = "simple_statement";

    public const string DetectStatementName = "detect_statement";

    public const string ReturnStatementName = "return_statement";

    public const string ExpressionName = "expression";

    public const string FilterExpressionName = "filter_expression";

    public const string DeclarationStatementName = "declaration_statement";

    public const string ClassDeclarationName = "class_declaration";

    public const string BasesName = "bases";

    public const string BaseClassName = "base_class";

    public const string FunctionDeclarationName = "function_declaration";

    public const string TypeReferenceName = "type_reference";

    public const string ParametersName = "parameters";

    public const string TypedParameterName = "typed_parameter";

    public const string UntypedParameterName = "untyped_parameter";

    public const string BlockName = "block";

    /// <summary>
    /// This is the type name tree-sitter gives to nodes it could not parse.
    /// </summary>
    public const string ErrorName = "ERROR";
    /// <summary>
    /// From here on, the values are the literal keyword tokens, which appear as anonymous nodes in
    /// the tree.
    /// </summary>
    public const string ReturnName = "return";
    public const string ClassName = "class";
    public const string DefName = "def";
    /// <summary>
    /// This keeps the grammar's capital letter, so a case-sensitive comparison with lowercase
    /// 'detect' does not match.
    /// </summary>
    public const string DetectName = "Detect";
    public const string FilterName = "filter";
    public const string NamespaceName = "namespace";
}
