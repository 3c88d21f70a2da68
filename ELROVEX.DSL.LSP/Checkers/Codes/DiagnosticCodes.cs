/*
 * Numbers each diagnostic the server can report. Every member has an explicit value, so a code
 * keeps its number even if members are reordered. Codes 0 to 16 carry the Syntax prefix and
 * describe parse problems such as a missing name, colon, parenthesis or newline. From 17 on, the
 * codes describe semantic and style findings such as unknown names, redeclarations, return
 * problems, nesting and unused parameters.
 */
namespace ELROVEX.DSL.LSP.Checkers.Codes;

public enum DiagnosticCodes : int
{
    SyntaxGeneral = 0,
    SyntaxNamespaceNameExpected = 1,
    SyntaxClassNameExpected = 2,
    SyntaxSemicolonExpected = 3,
    SyntaxBodyExpected = 4,
    SyntaxFuncNameExpected = 5,
    SyntaxFuncParamsExpected = 6,
    SyntaxOpenParenExpected = 7,
    SyntaxCloseParenExpected = 8,
    SyntaxPeriodExpected = 9,
    SyntaxDetectExpressionExpected = 10,
    SyntaxDetectVulnerTypeExpected = 11,
    SyntaxDetectPvoGrammarExpected = 12,
    SyntaxFilterVariableExpected = 13,
    SyntaxFilterExpected = 14,
    SyntaxFilterPvoGrammarExpected = 15,
    SyntaxNewlineExpected = 16,
    OnlyFunctionArgumentsCanBePassedToDetect = 17,
    UnknownVulnerabilityType = 18,
    UnknownPvoGrammar = 19,
    UnknownIdentifier = 20,
    FunctionRedeclaration = 21,
    ClassRedeclaration = 22,
    UnresolvedReferenceInFilter = 23,
    UnknownFilterArgument = 24,
    MultipleReturnStatements = 25,
    DuplicateFunctionParameterName = 26,
    DuplicateBaseClassName = 27,
    NestedClassDeclaration = 28,
    NestedFunctionDeclaration = 29,
    MultipleReturnWithTypedFunction = 30,
    ReturnTypeMismatch = 31,
    UnnecessaryPass = 32,
    UnusedParameter = 33
}
