/*
 * External scanner of the ELROVEX DSL grammar: indentation-based blocks and comments.
 *
 * Tokens (same order as `externals` in grammar.js):
 *   NEWLINE  a line break to a line of the same block (hidden `_newline`);
 *   INDENT   a line break to a deeper line (hidden `_indent`), after a header's `:`;
 *   DEDENT   closes one block (hidden `_dedent`);
 *   COMMENT  `#` up to the end of the line (the visible `comment`, an extra).
 *
 * The tokens depend only on the text and on the scanner's own state, never on which tokens the
 * parser would accept, so that error recovery sees the same line structure as a valid parse.
 *
 * At a line break (position P, after the line's trailing blanks), the scanner looks ahead, past
 * blank lines and comment-only lines, to the indentation N of the next line holding code:
 *   - N below the innermost open block (or end of input with blocks open): a NEWLINE spanning the
 *     line break at P and the blank lines right after it that are indented at least as deep as
 *     that block, so the end of a block's last line and those blank lines lie inside the block.
 *     The next call starts at the start of the line where that NEWLINE ends and returns one
 *     DEDENT, empty, popping one level; each call after it looks ahead from that line start in
 *     the same way against the new level (a NEWLINE if blank lines indented as deep come first,
 *     else the next DEDENT), until the line's level is reached;
 *   - otherwise, when code comes next: INDENT (N deeper, pushed) or NEWLINE (N equal) spanning
 *     from P (or that line start) to the code, line break and indentation included;
 *   - otherwise (a comment line comes first): INDENT or NEWLINE ending before the comment line,
 *     with a flag telling the next call to return the comment (its line break and indentation
 *     skipped), after which the comment's own line end is handled as above. Comment lines so
 *     never count for indentation, and the parser accepts any number of NEWLINEs between
 *     statements.
 * Indentation is counted here while advancing (one column per space or tab), never read from
 * the lexer's column.
 */
#include <tree_sitter/parser.h>

#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>

enum TokenType { NEWLINE, INDENT, DEDENT, COMMENT };

/* Deepest nesting kept; 1 + 2 * (MAX_DEPTH - 1) bytes must fit the serialization buffer. */
#define MAX_DEPTH 256

typedef struct {
  /* Indentation of each open block; indents[0] is the top level (0). */
  uint16_t indents[MAX_DEPTH];
  uint16_t depth;
  /* Set by an INDENT/NEWLINE whose line break is followed by a comment line. */
  bool comment_next;
  /* Set by a NEWLINE or DEDENT that ends blocks: the next call starts at the start of a line. */
  bool line_start;
} Scanner;

static void reset(Scanner *s) {
  s->indents[0] = 0;
  s->depth = 1;
  s->comment_next = false;
  s->line_start = false;
}

static bool is_blank(int32_t c) {
  return c == ' ' || c == '\t' || c == '\r' || c == '\f' || c == '\v' || c == 0xFEFF;
}

static bool token(TSLexer *lexer, enum TokenType type) {
  lexer->result_symbol = type;
  return true;
}

static bool scan_comment(TSLexer *lexer) {
  while (!lexer->eof(lexer) && lexer->lookahead != '\n' && lexer->lookahead != '\r') {
    lexer->advance(lexer, false);
  }
  lexer->mark_end(lexer);
  return token(lexer, COMMENT);
}

void *tree_sitter_jsadsl_external_scanner_create(void) {
  Scanner *s = (Scanner *)malloc(sizeof(Scanner));
  reset(s);
  return s;
}

void tree_sitter_jsadsl_external_scanner_destroy(void *payload) { free(payload); }

unsigned tree_sitter_jsadsl_external_scanner_serialize(void *payload, char *buffer) {
  Scanner *s = (Scanner *)payload;
  unsigned size = 0;
  buffer[size++] = (char)(s->comment_next | (s->line_start << 1));
  for (uint16_t i = 1; i < s->depth; i++) {
    buffer[size++] = (char)(s->indents[i] & 0xFF);
    buffer[size++] = (char)(s->indents[i] >> 8);
  }
  return size;
}

void tree_sitter_jsadsl_external_scanner_deserialize(void *payload, const char *buffer,
                                                     unsigned length) {
  Scanner *s = (Scanner *)payload;
  reset(s);
  if (length == 0) return;
  const unsigned char *b = (const unsigned char *)buffer;
  s->comment_next = (b[0] & 1) != 0;
  s->line_start = (b[0] & 2) != 0;
  for (unsigned i = 1; i + 1 < length && s->depth < MAX_DEPTH; i += 2) {
    s->indents[s->depth++] = (uint16_t)(b[i] | (b[i + 1] << 8));
  }
}

bool tree_sitter_jsadsl_external_scanner_scan(void *payload, TSLexer *lexer,
                                              const bool *valid_symbols) {
  (void)valid_symbols;
  Scanner *s = (Scanner *)payload;

  if (s->comment_next) {
    /* The comment line announced by the previous token. */
    s->comment_next = false;
    while (is_blank(lexer->lookahead) || lexer->lookahead == '\n') lexer->advance(lexer, true);
    if (lexer->lookahead == '#') return scan_comment(lexer);
    /* Only if the text changed under a reused token: end the line here. */
    lexer->mark_end(lexer);
    return token(lexer, NEWLINE);
  }

  bool line_start = s->line_start;
  s->line_start = false;
  if (!line_start) {
    while (is_blank(lexer->lookahead)) lexer->advance(lexer, true);

    if (lexer->lookahead == '#') return scan_comment(lexer);

    if (lexer->eof(lexer)) {
      if (s->depth > 1) {
        s->depth--;
        lexer->mark_end(lexer);
        return token(lexer, DEDENT);
      }
      return false;
    }

    if (lexer->lookahead != '\n') return false;
  }

  /* At the line break, or at a line start: tokens end here unless marked further below. */
  lexer->mark_end(lexer);
  uint16_t top = s->indents[s->depth - 1];
  bool comment_first = false, at_eof = false, keep = true, kept = false;
  uint32_t indent = 0;
  for (bool at_break = !line_start, at_p = at_break;; at_break = true, at_p = false) {
    if (at_break) {
      /* lookahead is '\n'. The one at P, and each one after it that ends a blank line indented
         at least to the innermost block, may end a NEWLINE that leaves that block. */
      keep = keep && !comment_first && (at_p || indent >= top);
      lexer->advance(lexer, false);
      if (keep) {
        lexer->mark_end(lexer);
        kept = true;
      }
    }
    indent = 0;
    while (is_blank(lexer->lookahead)) {
      if (lexer->lookahead == ' ' || lexer->lookahead == '\t') indent++;
      lexer->advance(lexer, false);
    }
    if (lexer->eof(lexer)) {
      at_eof = true;
      break;
    }
    if (lexer->lookahead == '\n') continue;
    if (lexer->lookahead != '#') break;
    comment_first = true;
    while (!lexer->eof(lexer) && lexer->lookahead != '\n') lexer->advance(lexer, false);
    if (lexer->eof(lexer)) {
      at_eof = true;
      break;
    }
  }

  if (indent > 0xFFFF) indent = 0xFFFF;

  if (s->depth > 1 && (at_eof || indent < top)) {
    s->line_start = true;
    if (kept) return token(lexer, NEWLINE);
    s->depth--;
    return token(lexer, DEDENT);
  }

  if (comment_first) {
    s->comment_next = true;
    if (!at_eof && indent > top && s->depth < MAX_DEPTH) {
      s->indents[s->depth++] = (uint16_t)indent;
      return token(lexer, INDENT);
    }
    return token(lexer, NEWLINE);
  }

  /* Only blank lines up to the end of the input: left to the lexer's whitespace. */
  if (at_eof) return false;

  lexer->mark_end(lexer);
  if (indent > top && s->depth < MAX_DEPTH) {
    s->indents[s->depth++] = (uint16_t)indent;
    return token(lexer, INDENT);
  }
  return token(lexer, NEWLINE);
}
