/*
 * Stand-in for TelbelorLibW_VC11.Dll, the suite's native helper library, which can't be had here.
 * It provides only the entry points TaldaRio calls:
 *
 * - The formula engine behind CreateFormulaDialog and CreateFormulaControl (TELBELOR_CFD_*): a small
 *   catalogue of functions, the fields of each handle, a real syntax check of formulas, and in place
 *   of the engine's own formula dialog a terminal prompt (fields listed on standard output, the
 *   formula read from standard input).
 *   Formula syntax: numbers, "strings" ("" inside is a quote), [field] ( ]] inside is a ']') or a
 *   bare field name, Function(arguments), + - * /, = != <> < > <= >=, ! && || NOT AND OR,
 *   value [NOT] IN (list), IF c THEN t [ELSEIF c THEN t] ELSE f ENDIF, line comments (//) and
 *   block comments (slash-star to star-slash).
 *
 * - HDFS browsing behind Hdfs.HdfsDirectoryInfo (DWC_*): no HDFS server can be had, so a local
 *   folder is served as the HDFS file system. The connection string is that folder's path (e.g.
 *   "/srv/hdfs"); the HDFS path "/a/b" is the folder's subfolder a/b. A listing is one string of
 *   names joined by ':', folders ending in '/'; a path that is not a folder gives no list (NULL),
 *   as a refused connection would.
 *
 * Strings cross as UTF-16 (CharSet.Unicode); returned strings stay owned here: by the handle until
 * its next call or its Term/Close, catalogue texts for good.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <unistd.h>
#include <sys/stat.h>

#include "../Utf16.h"

/* ---------- UTF-16 helpers ---------- */

static wchar16 Lower16(wchar16 c)
{
	return (c >= 'A' && c <= 'Z') ? (wchar16)(c + 32) : c;
}

/* Compares s[0..n) with the ASCII word, ignoring case. */
static int SameWord(const wchar16 *s, size_t n, const char *word)
{
	size_t i;
	for (i = 0; i < n && word[i]; i++)
		if (Lower16(s[i]) != (wchar16)((word[i] >= 'A' && word[i] <= 'Z') ? word[i] + 32 : word[i]))
			return 0;
	return i == n && word[i] == 0;
}

/* ---------- function catalogue ---------- */

typedef struct {
	const char *info[5]; /* category, display text, edit text, description, name */
} FunctionEntry;

static const FunctionEntry g_functions[] = {
	{{"Math", "Abs(x)", "Abs(x)", "Absolute value of x", "Abs"}},
	{{"Math", "Round(x, mult)", "Round(x, 1)", "Rounds x to the nearest multiple of mult", "Round"}},
	{{"Math", "Sqrt(x)", "Sqrt(x)", "Square root of x", "Sqrt"}},
	{{"Math", "Pow(x, e)", "Pow(x, e)", "x raised to the power e", "Pow"}},
	{{"Math", "Min(a, b)", "Min(a, b)", "The smaller of a and b", "Min"}},
	{{"Math", "Max(a, b)", "Max(a, b)", "The larger of a and b", "Max"}},
	{{"String", "Length(s)", "Length(s)", "Number of characters in s", "Length"}},
	{{"String", "Uppercase(s)", "Uppercase(s)", "s in upper case", "Uppercase"}},
	{{"String", "Lowercase(s)", "Lowercase(s)", "s in lower case", "Lowercase"}},
	{{"String", "Trim(s)", "Trim(s)", "s without leading and trailing spaces", "Trim"}},
	{{"String", "Left(s, n)", "Left(s, n)", "The first n characters of s", "Left"}},
	{{"String", "Substring(s, start, len)", "Substring(s, start, len)", "len characters of s from start (0-based)", "Substring"}},
	{{"Conversion", "ToNumber(s)", "ToNumber(s)", "The number written in s", "ToNumber"}},
	{{"Conversion", "ToString(x, decimals)", "ToString(x, 2)", "x written with the given number of decimals", "ToString"}},
	{{"Test", "IsNull(v)", "IsNull(v)", "True when v has no value", "IsNull"}},
	{{"Test", "IsEmpty(v)", "IsEmpty(v)", "True when v is null or an empty string", "IsEmpty"}},
	{{"Spatial", "Distance(Point1, Point2, Units)", "Distance(Point1, Point2, \"Mi\")", "Distance between two points in the given units", "Distance"}},
	{{"Spatial", "Area(SpatialObj, Units)", "Area(SpatialObj, \"SqMi\")", "Area of a spatial object in the given units", "Area"}},
	{{"Spatial", "Perimeter(SpatialObj, Units)", "Perimeter(SpatialObj, \"Mi\")", "Perimeter of a spatial object in the given units", "Perimeter"}},
};
#define NUM_FUNCTIONS ((int)(sizeof(g_functions) / sizeof(g_functions[0])))

static wchar16 *g_functionTexts[NUM_FUNCTIONS][5];

int TELBELOR_CFD_GetNumFunctions(void)
{
	return NUM_FUNCTIONS;
}

const wchar16 *TELBELOR_CFD_GetFunctionInfo(int nWhichFunction, int nWhichInfo)
{
	if (nWhichFunction < 0 || nWhichFunction >= NUM_FUNCTIONS || nWhichInfo < 0 || nWhichInfo > 4)
		return NULL;
	if (!g_functionTexts[nWhichFunction][nWhichInfo])
		g_functionTexts[nWhichFunction][nWhichInfo] = Utf8To16(g_functions[nWhichFunction].info[nWhichInfo]);
	return g_functionTexts[nWhichFunction][nWhichInfo];
}

/* ---------- handles and fields ---------- */

typedef struct {
	wchar16 *name;
	wchar16 *description;
	int type; /* 0 number, 1 string, 2 spatial (CreateFormulaControl.TFormulaVarType) */
} Field;

typedef struct {
	Field *fields;
	int numFields;
	wchar16 *message;    /* last TestFormula result */
	int errorPos;
	wchar16 *formula;    /* last ShowDialogExport result */
} FormulaEngine;

void *TELBELOR_CFD_Init(void)
{
	FormulaEngine *e = calloc(1, sizeof(FormulaEngine));
	e->errorPos = -1;
	return e;
}

void TELBELOR_CFD_Term(FormulaEngine *e)
{
	if (!e)
		return;
	for (int i = 0; i < e->numFields; i++) {
		free(e->fields[i].name);
		free(e->fields[i].description);
	}
	free(e->fields);
	free(e->message);
	free(e->formula);
	free(e);
}

static wchar16 *Copy16(const wchar16 *s)
{
	size_t n = Length16(s);
	wchar16 *c = malloc((n + 1) * sizeof(wchar16));
	if (s)
		memcpy(c, s, n * sizeof(wchar16));
	c[n] = 0;
	return c;
}

void TELBELOR_CFD_AddField(FormulaEngine *e, const wchar16 *pFieldName, const wchar16 *pFormula, const wchar16 *pCategory,
	const wchar16 *pVintage, const wchar16 *pSubCategory, const wchar16 *pDescription, int bIsString)
{
	e->fields = realloc(e->fields, (e->numFields + 1) * sizeof(Field));
	e->fields[e->numFields].name = Copy16(pFieldName);
	e->fields[e->numFields].description = Copy16(pDescription);
	e->fields[e->numFields].type = bIsString;
	e->numFields++;
}

/* ---------- formula check ---------- */

enum { T_END, T_NUMBER, T_STRING, T_FIELD, T_NAME, T_OPERATOR, T_OPEN, T_CLOSE, T_COMMA };

typedef struct {
	FormulaEngine *e;
	const wchar16 *text;
	size_t length, pos;
	int type;          /* current token */
	size_t start, end; /* its span */
	const char *error; /* first error found */
	size_t errorStart, errorEnd; /* the text the error names */
	int errorPos;
} Parser;

static void Fail(Parser *p, const char *message, size_t pos, size_t nameStart, size_t nameEnd)
{
	if (p->error)
		return;
	p->error = message;
	p->errorPos = (int)pos;
	p->errorStart = nameStart;
	p->errorEnd = nameEnd;
}

static int IsNameChar(wchar16 c, int first)
{
	return c == '_' || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c >= 0x80 || (!first && c >= '0' && c <= '9');
}

/* Reads the next token into p->type/start/end; lexical errors end the check. */
static void Next(Parser *p)
{
	const wchar16 *t = p->text;
	size_t n = p->length, i = p->pos;
	for (;;) {
		while (i < n && (t[i] == ' ' || t[i] == '\t' || t[i] == '\r' || t[i] == '\n'))
			i++;
		if (i + 1 < n && t[i] == '/' && t[i + 1] == '/') {
			while (i < n && t[i] != '\n')
				i++;
		} else if (i + 1 < n && t[i] == '/' && t[i + 1] == '*') {
			size_t open = i;
			for (i += 2; i + 1 < n && !(t[i] == '*' && t[i + 1] == '/'); i++)
				;
			if (i + 1 >= n) {
				Fail(p, "Comment not closed: '/*' has no '*/'", open, 0, 0);
				p->type = T_END;
				p->start = p->end = p->pos = n;
				return;
			}
			i += 2;
		} else
			break;
	}
	p->start = i;
	if (i >= n)
		p->type = T_END;
	else if ((t[i] >= '0' && t[i] <= '9') || (t[i] == '.' && i + 1 < n && t[i + 1] >= '0' && t[i + 1] <= '9')) {
		p->type = T_NUMBER;
		while (i < n && ((t[i] >= '0' && t[i] <= '9') || t[i] == '.'))
			i++;
		if (i < n && (t[i] == 'e' || t[i] == 'E')) {
			i++;
			if (i < n && (t[i] == '+' || t[i] == '-'))
				i++;
			while (i < n && t[i] >= '0' && t[i] <= '9')
				i++;
		}
	} else if (t[i] == '"' || t[i] == '[') {
		wchar16 close = t[i] == '"' ? '"' : ']';
		p->type = t[i] == '"' ? T_STRING : T_FIELD;
		for (i++;; i++) {
			if (i >= n) {
				Fail(p, close == '"' ? "Unbalanced quotes: string not closed" : "Unbalanced brackets: '[' has no ']'", p->start, 0, 0);
				p->type = T_END;
				break;
			}
			if (t[i] == close) {
				if (i + 1 < n && t[i + 1] == close)
					i++;
				else {
					i++;
					break;
				}
			}
		}
	} else if (IsNameChar(t[i], 1)) {
		p->type = T_NAME;
		while (i < n && IsNameChar(t[i], 0))
			i++;
	} else if (t[i] == '(' || t[i] == ')' || t[i] == ',') {
		p->type = t[i] == '(' ? T_OPEN : t[i] == ')' ? T_CLOSE : T_COMMA;
		i++;
	} else if (t[i] == ']') {
		Fail(p, "Unbalanced brackets: ']' without '['", i, 0, 0);
		p->type = T_END;
		i = n;
	} else if (strchr("+-*/=<>!&|", (char)t[i]) && t[i] < 0x80) {
		p->type = T_OPERATOR;
		if (i + 1 < n && ((t[i] == '&' && t[i + 1] == '&') || (t[i] == '|' && t[i + 1] == '|') ||
			(strchr("=<>!", (char)t[i]) && t[i + 1] == '=') || (t[i] == '<' && t[i + 1] == '>')))
			i += 2;
		else if (t[i] == '&' || t[i] == '|') {
			Fail(p, "Unknown operator", i, 0, 0);
			i = n;
			p->type = T_END;
		} else
			i++;
	} else {
		Fail(p, "Unexpected character", i, i, i + 1);
		p->type = T_END;
		i = n;
	}
	p->end = p->type == T_END ? p->start : i;
	p->pos = i;
}

static int IsOperator(Parser *p, const char *op)
{
	size_t n = p->end - p->start;
	return p->type == T_OPERATOR && strlen(op) == n && SameWord(p->text + p->start, n, op);
}

static int IsKeyword(Parser *p, const char *word)
{
	return p->type == T_NAME && SameWord(p->text + p->start, p->end - p->start, word);
}

static int IsReserved(Parser *p)
{
	static const char *words[] = {"AND", "OR", "NOT", "IN", "IF", "THEN", "ELSE", "ELSEIF", "ENDIF"};
	for (size_t i = 0; i < sizeof(words) / sizeof(words[0]); i++)
		if (IsKeyword(p, words[i]))
			return 1;
	return 0;
}

/* Finds a field by name (case ignored); [a]]b] names the field a]b. */
static int KnownField(Parser *p, size_t start, size_t end, int bracketed)
{
	for (int f = 0; f < p->e->numFields; f++) {
		const wchar16 *name = p->e->fields[f].name;
		size_t i = start, k = 0;
		while (i < end && name[k] && Lower16(p->text[i]) == Lower16(name[k])) {
			i += (bracketed && p->text[i] == ']') ? 2 : 1;
			k++;
		}
		if (i == end && !name[k])
			return 1;
	}
	return 0;
}

static int KnownFunction(Parser *p)
{
	for (int f = 0; f < NUM_FUNCTIONS; f++)
		if (SameWord(p->text + p->start, p->end - p->start, g_functions[f].info[4]))
			return 1;
	return 0;
}

static void Expression(Parser *p);

static void Expect(Parser *p, const char *keyword, const char *message)
{
	if (IsKeyword(p, keyword))
		Next(p);
	else
		Fail(p, message, p->start, 0, 0);
}

static void CloseBracket(Parser *p, size_t open)
{
	if (p->type == T_CLOSE)
		Next(p);
	else if (p->type == T_END)
		Fail(p, "Unbalanced brackets: '(' has no ')'", open, 0, 0);
	else
		Fail(p, "Missing operator or ')'", p->start, 0, 0);
}

static void Operand(Parser *p)
{
	if (p->error)
		return;
	if (p->type == T_NUMBER || p->type == T_STRING)
		Next(p);
	else if (p->type == T_FIELD) {
		if (!KnownField(p, p->start + 1, p->end - 1, 1))
			Fail(p, "Unknown field: ", p->start, p->start + 1, p->end - 1);
		Next(p);
	} else if (p->type == T_OPEN) {
		size_t open = p->start;
		Next(p);
		Expression(p);
		CloseBracket(p, open);
	} else if (IsKeyword(p, "IF")) {
		Next(p);
		Expression(p);
		Expect(p, "THEN", "Missing THEN");
		Expression(p);
		while (!p->error && IsKeyword(p, "ELSEIF")) {
			Next(p);
			Expression(p);
			Expect(p, "THEN", "Missing THEN");
			Expression(p);
		}
		Expect(p, "ELSE", "Missing ELSE");
		Expression(p);
		Expect(p, "ENDIF", "Missing ENDIF");
	} else if (p->type == T_NAME && !IsReserved(p)) {
		size_t start = p->start, end = p->end;
		int known = KnownFunction(p);
		Next(p);
		if (p->type == T_OPEN) {
			size_t open = p->start;
			if (!known)
				Fail(p, "Unknown function: ", start, start, end);
			Next(p);
			if (p->type != T_CLOSE) {
				Expression(p);
				while (!p->error && p->type == T_COMMA) {
					Next(p);
					Expression(p);
				}
			}
			CloseBracket(p, open);
		} else if (!KnownField(p, start, end, 0))
			Fail(p, "Unknown field: ", start, start, end);
	} else
		Fail(p, "Missing operand", p->start, 0, 0);
}

static void Unary(Parser *p)
{
	if (IsOperator(p, "-")) {
		Next(p);
		Unary(p);
	} else
		Operand(p);
}

static void Product(Parser *p)
{
	Unary(p);
	while (!p->error && (IsOperator(p, "*") || IsOperator(p, "/"))) {
		Next(p);
		Unary(p);
	}
}

static void Sum(Parser *p)
{
	Product(p);
	while (!p->error && (IsOperator(p, "+") || IsOperator(p, "-"))) {
		Next(p);
		Product(p);
	}
}

static void Comparison(Parser *p)
{
	static const char *ops[] = {"=", "==", "!=", "<>", "<", ">", "<=", ">="};
	Sum(p);
	if (p->error)
		return;
	for (size_t i = 0; i < sizeof(ops) / sizeof(ops[0]); i++)
		if (IsOperator(p, ops[i])) {
			Next(p);
			Sum(p);
			return;
		}
	if (IsKeyword(p, "NOT")) {
		Next(p);
		if (!IsKeyword(p, "IN")) {
			Fail(p, "Missing IN after NOT", p->start, 0, 0);
			return;
		}
	}
	if (IsKeyword(p, "IN")) {
		Next(p);
		if (p->type != T_OPEN) {
			Fail(p, "Missing '(' after IN", p->start, 0, 0);
			return;
		}
		size_t open = p->start;
		Next(p);
		Expression(p);
		while (!p->error && p->type == T_COMMA) {
			Next(p);
			Expression(p);
		}
		CloseBracket(p, open);
	}
}

static void Negation(Parser *p)
{
	if (IsOperator(p, "!") || IsKeyword(p, "NOT")) {
		Next(p);
		Negation(p);
	} else
		Comparison(p);
}

static void Conjunction(Parser *p)
{
	Negation(p);
	while (!p->error && (IsOperator(p, "&&") || IsKeyword(p, "AND"))) {
		Next(p);
		Negation(p);
	}
}

static void Expression(Parser *p)
{
	Conjunction(p);
	while (!p->error && (IsOperator(p, "||") || IsKeyword(p, "OR"))) {
		Next(p);
		Conjunction(p);
	}
}

/* Returns "" when the formula is right, else the message; the error position is kept for
   TELBELOR_CFD_TestFormulaLastErrorPos. */
const wchar16 *TELBELOR_CFD_TestFormula(FormulaEngine *e, const wchar16 *pFormula)
{
	Parser p = {0};
	p.e = e;
	p.text = pFormula;
	p.length = Length16(pFormula);
	Next(&p);
	Expression(&p);
	if (!p.error && p.type == T_CLOSE)
		Fail(&p, "Unbalanced brackets: ')' without '('", p.start, 0, 0);
	else if (!p.error && p.type != T_END)
		Fail(&p, "Missing operator", p.start, 0, 0);

	free(e->message);
	if (!p.error) {
		e->errorPos = -1;
		e->message = Copy16(NULL);
	} else {
		size_t n = strlen(p.error), k = p.errorEnd - p.errorStart;
		e->errorPos = p.errorPos;
		e->message = malloc((n + k + 1) * sizeof(wchar16));
		for (size_t i = 0; i < n; i++)
			e->message[i] = (wchar16)p.error[i];
		memcpy(e->message + n, pFormula + p.errorStart, k * sizeof(wchar16));
		e->message[n + k] = 0;
	}
	return e->message;
}

int TELBELOR_CFD_TestFormulaLastErrorPos(FormulaEngine *e)
{
	return e->errorPos;
}

/* Stands in for the engine's formula dialog: lists the fields, reads one line of standard input
   as the formula; "" when the input has ended. */
const wchar16 *TELBELOR_CFD_ShowDialogExport(FormulaEngine *e, int nFieldName)
{
	static const char *types[] = {"number", "string", "spatial"};
	char *line, c;
	size_t size, n = 0;

	printf("Fields:\n");
	for (int i = 0; i < e->numFields; i++) {
		char *name = Utf16To8N(e->fields[i].name, Length16(e->fields[i].name));
		printf("  [%s] (%s)\n", name, e->fields[i].type >= 0 && e->fields[i].type <= 2 ? types[e->fields[i].type] : "other");
		free(name);
	}
	printf("Formula: ");
	fflush(stdout);

	/* Read a byte at a time, so nothing past the line is taken from standard input. */
	line = malloc(size = 256);
	while (read(0, &c, 1) == 1 && c != '\n') {
		if (n + 1 >= size)
			line = realloc(line, size *= 2);
		line[n++] = c;
	}
	while (n > 0 && line[n - 1] == '\r')
		n--;
	line[n] = 0;
	free(e->formula);
	e->formula = Utf8To16(line);
	free(line);
	return e->formula;
}

/* ---------- HDFS browsing over a local folder ---------- */

typedef struct {
	char *root;      /* the local folder standing for the HDFS root */
	wchar16 *list;   /* last listing */
} HdfsBrowser;

void *DWC_OpenHdfsBrowser(const wchar16 *connString)
{
	HdfsBrowser *b = calloc(1, sizeof(HdfsBrowser));
	b->root = Utf16To8N(connString, Length16(connString));
	return b;
}

static int CompareNames(const void *a, const void *b)
{
	return strcmp(*(char *const *)a, *(char *const *)b);
}

const wchar16 *DWC_HdfsBrowserDirectoryList(HdfsBrowser *b, const wchar16 *path)
{
	char *relative = Utf16To8N(path, Length16(path));
	char *folder = malloc(strlen(b->root) + strlen(relative) + 2);
	DIR *dir;
	struct dirent *entry;
	char **names = NULL;
	size_t count = 0, total = 1;

	sprintf(folder, "%s/%s", b->root, relative);
	free(relative);
	dir = *b->root ? opendir(folder) : NULL; /* no folder named: nothing to connect to */
	if (!dir) {
		free(folder);
		return NULL;
	}
	while ((entry = readdir(dir)) != NULL) {
		struct stat st;
		char *full;
		if (!strcmp(entry->d_name, ".") || !strcmp(entry->d_name, ".."))
			continue;
		full = malloc(strlen(folder) + strlen(entry->d_name) + 2);
		sprintf(full, "%s/%s", folder, entry->d_name);
		int isDir = stat(full, &st) == 0 && S_ISDIR(st.st_mode);
		free(full);
		names = realloc(names, (count + 1) * sizeof(char *));
		names[count] = malloc(strlen(entry->d_name) + 2);
		sprintf(names[count], isDir ? "%s/" : "%s", entry->d_name);
		total += strlen(names[count]) + 1;
		count++;
	}
	closedir(dir);
	free(folder);

	qsort(names, count, sizeof(char *), CompareNames);
	char *joined = malloc(total);
	joined[0] = 0;
	for (size_t i = 0; i < count; i++) {
		if (i > 0)
			strcat(joined, ":");
		strcat(joined, names[i]);
		free(names[i]);
	}
	free(names);
	free(b->list);
	b->list = Utf8To16(joined);
	free(joined);
	return b->list;
}

void DWC_HdfsBrowserClose(HdfsBrowser *b)
{
	if (!b)
		return;
	free(b->root);
	free(b->list);
	free(b);
}
