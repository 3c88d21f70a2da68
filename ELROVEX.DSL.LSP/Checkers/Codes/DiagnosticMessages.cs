/*
 * Maps diagnostic codes to English message templates and fills in their placeholders to produce
 * the text checkers put into each Diagnostic. The table is a private static read-only dictionary
 * built once when the class is first used, and Format is the only public way to reach it. Format
 * looks up the code, throws when the code has no template, and otherwise applies composite
 * formatting. The checker base classes pass their params arguments straight through, so the count
 * and order of those arguments must match the code's placeholders. For example, UnknownIdentifier
 * with the single argument "x" gives "Unknown identifier 'x'".
 */
namespace ELROVEX.DSL.LSP.Checkers.Codes;

/// <summary>
/// The dictionary is never written after initialization, so calls to Format from several checkers
/// only read it.
/// </summary>
public static class DiagnosticMessages
{
    /// <summary>
    /// Every DiagnosticCodes value that is reported must have an entry here, or Format throws.
    /// Templates are composite format strings, so a literal brace must be written doubled.
    /// </summary>
    private static readonly Dictionary<DiagnosticCodes, string> Messages = new()
    {
        { DiagnosticCodes.SyntaxGeneral, "Syntax error: {0}" },
        { DiagnosticCodes.SyntaxNamespaceNameExpected, "Namespace name expected" },
        { DiagnosticCodes.SyntaxClassNameExpected, "Class name expected" },
        { DiagnosticCodes.SyntaxSemicolonExpected, "`:` expected" },
        { DiagnosticCodes.SyntaxBodyExpected, "Body expected. Use `pass` to make an empty one" },
        { DiagnosticCodes.SyntaxFuncNameExpected, "Function name expected" },
        { DiagnosticCodes.SyntaxFuncParamsExpected, "Function parameters expected" },
        { DiagnosticCodes.SyntaxOpenParenExpected, "`(` expected" },
        { DiagnosticCodes.SyntaxCloseParenExpected, "`)` expected" },
        { DiagnosticCodes.SyntaxPeriodExpected, "`.` expected" },
        { DiagnosticCodes.SyntaxDetectExpressionExpected, "Function argument is expected at the first argument of Detect" },
        { DiagnosticCodes.SyntaxDetectVulnerTypeExpected, "Vulnerability type is expected at the second argument of Detect" },
        { DiagnosticCodes.SyntaxDetectPvoGrammarExpected, "PVO Grammar is expected at the third argument of Detect" },
        { DiagnosticCodes.SyntaxFilterVariableExpected, "Function argument is expected" },
        { DiagnosticCodes.SyntaxFilterExpected, "`filter` is expected" },
        { DiagnosticCodes.SyntaxFilterPvoGrammarExpected, "PVO grammar is expected at the only one argument" },
        { DiagnosticCodes.SyntaxNewlineExpected, "Newline expected between statements" },
        { DiagnosticCodes.OnlyFunctionArgumentsCanBePassedToDetect, "Only arguments of function can be passed as the first value to Detect. Got name {0}, but available are [{1}]" },
        { DiagnosticCodes.UnknownPvoGrammar, "Unknown PVO Grammar identifier {0}" },
        { DiagnosticCodes.UnknownIdentifier, "Unknown identifier '{0}'" },
        { DiagnosticCodes.UnknownVulnerabilityType, "Unknown vulnerability type {0}" },
        { DiagnosticCodes.FunctionRedeclaration, "Function {0} is declared multiple times" },
        { DiagnosticCodes.ClassRedeclaration, "Class {0} is declared multiple times" },
        { DiagnosticCodes.UnresolvedReferenceInFilter, "Only arguments of function can be filter's argument. Got name {0}, but available are [{1}]" },
        { DiagnosticCodes.UnknownFilterArgument, "Unknown filter argument '{0}'. Expected PVO Grammar or Vulnerability Type" },
        { DiagnosticCodes.MultipleReturnStatements, "Return statement is declared multiple times" },
        { DiagnosticCodes.DuplicateFunctionParameterName, "Duplicate function parameter name {0}" },
        { DiagnosticCodes.DuplicateBaseClassName, "Duplicate base class name '{0}'" },
        { DiagnosticCodes.NestedClassDeclaration, "Nested class declarations are not allowed" },
        { DiagnosticCodes.NestedFunctionDeclaration, "Nested function declarations are not allowed" },
        { DiagnosticCodes.MultipleReturnWithTypedFunction, "Multiple return values are not allowed in functions with return type '{0}'" },
        { DiagnosticCodes.ReturnTypeMismatch, "Cannot return value of type '{0}' from function with return type '{1}'" },
        { DiagnosticCodes.UnnecessaryPass, "Unnecessary 'pass' statement - the body already contains other statements" },
        { DiagnosticCodes.UnusedParameter, "Parameter '{0}' is never used" }
    };

    /// <summary>
    /// The number of args must cover the highest placeholder index in the template, or
    /// string.Format throws FormatException; extra arguments are ignored.
    /// </summary>
    public static string Format(DiagnosticCodes code, object[] args)
    {
        // The values are non-nullable strings, so null here means only that the code has no entry.
        var message = Messages.GetValueOrDefault(code);
        // This check turns a missing entry into an exception that names the code. Without it, null
        // would reach string.Format, which throws ArgumentNullException without saying which code
        // lacked a template.
        if (message == null)
        {
            // Nothing in ReportError catches this, so an unregistered code surfaces at the call
            // that tried to report it, not as an empty message.
            throw new InvalidOperationException($"can't get message for diagnostic code {code}");
        }

        // For OnlyFunctionArgumentsCanBePassedToDetect with args "y" and "a, b", {0} and {1} are
        // filled to give "... Got name y, but available are [a, b]". A template without
        // placeholders, such as "Class name expected", comes back unchanged whatever args are
        // passed.
        return string.Format(message, args);
    }
}
