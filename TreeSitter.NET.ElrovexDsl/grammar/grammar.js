/**
 * Tree-sitter grammar of the ELROVEX DSL (exported as `tree_sitter_jsadsl`).
 *
 * Blocks follow indentation, as in Python: the external scanner (src/scanner.c) turns line breaks
 * into the hidden tokens `_newline`, `_indent` and `_dedent`, and also reads `#` comments, so that
 * blank and comment lines never count for indentation. A header's `_indent` stays outside the
 * body node, so `block` and `declarations_block` start at their first statement; they end after
 * the line break of their last line and the blank lines after it that are indented as deep.
 * `_newline` is accepted anywhere between statements but never required: two statements on one
 * row parse, and MissingNewlineChecker reports them.
 *
 * The C# side reads the tree by node type, field name and child index (see
 * ELROVEX.DSL.LSP/Abstract/NodeChildren.cs and the checkers), so the child order of the rules
 * below is part of the contract. Error recovery is shaped for SyntaxErrorsChecker:
 * - Tree-sitter inserts a single MISSING token only where the token that follows then completes a
 *   rule. Hence the hidden `_..._header`, `_..._name`, `_detect_open`, `_filter_keyword` and
 *   `_filter_id` rules (their children count as children of the visible parent): a missing name,
 *   `:`, `(`, `filter` or filter argument comes out as a MISSING node at its usual index.
 * - Parts a checker names but that no single token can stand for are optional instead: bodies
 *   (`namespace a:` at the end of a file), the parameter list (`def f:`) and each Detect argument
 *   (`Detect(a, T)`, `Detect(a, , G)`).
 * - Blocks may be empty, so that recovery can skip a bad only statement inside its block.
 *
 * Regenerate src/parser.c from this folder with the tree-sitter 0.20.7 CLI (ABI 14):
 *   tree-sitter generate --no-bindings
 */

const commaSep1 = (rule) => seq(rule, repeat(seq(',', rule)));

module.exports = grammar({
  name: 'jsadsl',

  externals: $ => [$._newline, $._indent, $._dedent, $.comment],

  extras: $ => [/[ \t\r\n\f\u000B\uFEFF]/, $.comment],

  word: $ => $.identifier,

  rules: {
    module: $ => repeat(choice($.namespace_declaration, $._newline)),

    // namespace(0) name(1) :(2) body(3)
    namespace_declaration: $ => seq(
      $._namespace_header,
      optional(seq($._indent, field('body', $.declarations_block))),
    ),

    _namespace_header: $ => seq('namespace', $._namespace_name, ':'),

    _namespace_name: $ => field('name', $.namespace_name),

    namespace_name: $ => /[A-Za-z_][A-Za-z0-9_]*(\\[A-Za-z_][A-Za-z0-9_]*)*/,

    declarations_block: $ => seq(
      repeat(choice($.class_declaration, $.function_declaration, $.empty_declaration, $._newline)),
      $._dedent,
    ),

    // class(0) name(1) :(2) body(3), or class(0) name(1) ((2) bases(3) :(4) body(5)
    class_declaration: $ => seq(
      $._class_header,
      optional(seq($._indent, field('body', $.declarations_block))),
    ),

    _class_header: $ => seq(
      'class',
      $._class_name,
      optional(seq('(', field('bases', $.bases))),
      ':',
    ),

    _class_name: $ => field('name', $.identifier),

    bases: $ => seq(optional(commaSep1(field('base_class', $.base_class))), ')'),

    base_class: $ => $._dotted_name,

    // def(0) name(1) ((2) parameters(3) :(4) body(5), or with returnType(1) after def, one more
    function_declaration: $ => seq(
      $._function_header,
      optional(seq($._indent, field('body', $.block))),
    ),

    _function_header: $ => seq(
      'def',
      optional(field('returnType', $.type_reference)),
      $._function_name,
      optional(seq('(', field('parameters', $.parameters))),
      ':',
    ),

    _function_name: $ => field('name', $.identifier),

    parameters: $ => seq(optional(commaSep1(choice($.typed_parameter, $.untyped_parameter))), ')'),

    typed_parameter: $ => seq(field('type', $.type_reference), field('name', $.identifier)),

    untyped_parameter: $ => field('name', $.identifier),

    type_reference: $ => $._dotted_name,

    _dotted_name: $ => seq($.identifier, repeat(seq('.', $.identifier))),

    block: $ => seq(
      repeat(choice(
        $.return_statement,
        $.detect_statement,
        $.empty_declaration,
        $.function_declaration,
        $.class_declaration,
        $._newline,
      )),
      $._dedent,
    ),

    return_statement: $ => seq(
      'return',
      commaSep1(field('return_exp', choice($.identifier, $.taint_expression, $.filter_expression))),
    ),

    // Detect(0) ((1) vulnerable_exp(2) ,(3) vuln_type(4) ,(5) pvo_grammar(6) )(7)
    detect_statement: $ => seq(
      $._detect_open,
      optional(field('vulnerable_exp', $.identifier)),
      optional(seq(
        ',',
        optional(field('vuln_type', $.identifier)),
        optional(seq(',', optional(field('pvo_grammar', $.identifier)))),
      )),
      ')',
    ),

    _detect_open: $ => seq('Detect', '('),

    // variable(0) .(1) filter(2) ((3) filterId(4) )(5)
    filter_expression: $ => seq(
      field('variable', $.identifier),
      $._filter_keyword,
      '(',
      $._filter_id,
      ')',
    ),

    _filter_keyword: $ => seq('.', 'filter'),

    _filter_id: $ => field('filterId', $.identifier),

    // Leaf nodes: the code action for an unnecessary `pass` expects the node at its offset to be
    // the empty_declaration itself.
    taint_expression: $ => 'Taint',

    empty_declaration: $ => 'pass',

    identifier: $ => /[A-Za-z_][A-Za-z0-9_]*/,
  },
});
