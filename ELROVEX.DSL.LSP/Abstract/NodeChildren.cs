namespace ELROVEX.DSL.LSP.Abstract;

public static class NodeChildren
{
    //We use the fact that kw nodes are named anonymous
    //to avoid magic numbers

    //namespace_declaration: $ => seq(
    //    'namespace',
    //    $.namespace_name,
    //    ':',
    //    $._body
    //),
    public const int NamespaceNamespaceKw = 0;
    /// <summary>
    /// String constants are grammar field names and must match the field labels exactly. Int
    /// constants are positions counted over all children, anonymous keyword and punctuation tokens
    /// included.
    /// </summary>
    public const string NamespaceName = "name";
    public const string NamespaceBody = "body";
    public const int NamespaceColon = 2;

    //class_declaration: $ => prec.dynamic(1,seq(
    //    optional(seq(
    //        'class',
    //        $.identifier,
    //        ':'
    //    )),
    //    optional(seq(
    //        'class',
    //        $.identifier,
    //        '(',
    //        optional($.bases),
    //        ')',
    //        ':'
    //    )),
    //    $.declarations_block
    //)),
    public const int ClassClassKw = 0;
    public const string ClassDeclName = "name";
    /// <summary>
    /// Bases exist only in the parenthesised class form, and even there they are optional, so this
    /// field can be absent.
    /// </summary>
    public const string ClassDeclBases = "bases";
    public const string ClassDeclBody = "body";
    public const int ClassWithBasesColon = 4;
    public const int ClassWithoutBasesColon = 2;

    //bases: $ => seq(
    //    $.base_class,
    //    repeat(seq(
    //        ',',
    //        $.base_class
    //    ))
    //),
    public const string BaseClassListClassName = "base_class";

    //function_declaration : $ => prec.dynamic(1,seq(
    //    optional(seq(
    //        'def',
    //        $.type_reference,
    //        $.identifier,
    //        '(',
    //        $.parameters,
    //        ')',
    //        ':'
    //    )),
    //    optional(seq(
    //        'def',
    //        $.identifier,
    //        '(',
    //        $.parameters,
    //        ')',
    //        ':'
    //    )),
    //    $.block
    //)),
    public const int FunctionDefKw = 0;
    /// <summary>
    /// Only the first function form has a return type, so this field is missing for untyped
    /// functions.
    /// </summary>
    public const string FunctionReturnType = "returnType";
    public const string FunctionName = "name";
    public const string FunctionParameters = "parameters";
    public const string FunctionBody = "body";
    /// <summary>
    /// Counted with tokens: 'def' 0, type 1, name 2, '(' 3, parameters 4 (ending with ')'), ':' 5.
    /// </summary>
    public const int FunctionWithTypeColon = 5;
    public const int FunctionWithoutTypeColon = 4;

    //parameters: $ => seq(
    //    $.typed_parameter,
    //    repeat(seq(
    //        ',',
    //        $.typed_parameter
    //    ))
    //),
    
    //typed_parameter: $ => seq(
    //    optional($.type_reference),
    //    $.untyped_parameter
    //),
    
    //type_reference: $ => prec.dynamic(1,seq(
    //    $.namespace_name,
    //    '.',
    //    $.identifier
    //)),
    
    //untyped_parameter: $ => seq(
    //    $.identifier
    //),
    public const string ParameterName = "name";
    /// <summary>
    /// The type_reference is optional in typed_parameter, so looking up this field can find
    /// nothing.
    /// </summary>
    public const string ParameterType = "type";
    
    //simple_statements: $ => choice(
    //    $.filter_expression,
    //    $.declaration_statement,
    //    $.return_statement,
    //    seq(
    //        repeat(seq(
    //                $.detect_statement,
    //                '.'
    //            )
    //        ),
    //        $.detect_statement
    //        )
    //),
    
    //detect_statement: $ => prec.dynamic(1,seq(
    //    'Detect',
    //    '(',
    //    $.expression,
    //    ',',
    //    $.identifier,
    //    ',',
    //    $.identifier,
    //    ')'
    //)),
    public const int DetectDetectKw = 0;
    /// <summary>
    /// The field labels differ from the rule names: vulnerable_exp, not expression.
    /// </summary>
    public const string DetectExpression = "vulnerable_exp";
    public const string DetectVulnerabilityType = "vuln_type";
    public const string DetectPvoGrammar = "pvo_grammar";
    /// <summary>
    /// Detect children by position: 'Detect' 0, '(' 1, expression 2, ',' 3, type 4, ',' 5, grammar
    /// 6, ')' 7.
    /// </summary>
    public const int DetectOpenParenthesis = 1;
    public const int DetectCommaAfterExpr = 3;
    public const int DetectCommaAfterType = 5;
    public const int DetectCloseParenthesis = 7;

    //filter_expression: $ => prec.dynamic(1,seq(
    //    'filter',
    //    $.identifier,
    //    '.',
    //    $.identifier,
    //    '(',
    //    $.identifier,
    //    ')'
    //)),
    public const int FilterFilterKw = 2;
    public const string FilterVariable = "variable";
    public const string FilterFilterId = "filterId";
    public const int FilterPeriod = 1;
    public const int FilterOpenParenthesis = 3;
    public const int FilterCloseParenthesis = 5;
    
    //return_statement: $ => prec.dynamic(1,seq(
    //    'return',
    //    $.expression
    //)),
    public const int ReturnKw = 0;
    public const string ReturnExpression = "return_exp";
}
