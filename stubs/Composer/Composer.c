/*
 * Stand-in for TELBELORComposer2_VC11.dll, the suite's document composition and rendering engine,
 * which can't be had here. It provides the entry points ComposerWrapper declares, over libxml2:
 *
 * - A document is an XML document (from a file or from memory); its handle is the xmlDocPtr. Items
 *   are elements (xmlNodePtr); the document handle is also the item above the root element.
 * - ComposerGetFirst/GetNext walk the child elements of an item that have the given name (any
 *   element for an empty name); properties are attributes; CreateElement/AddChild/RemoveChild edit
 *   the tree.
 * - Each call on a document or one of its items clears the document's last error, and a failure
 *   (a file that is missing or not XML, an unknown format, ...) sets it for ComposerGetLastError.
 *   A document that could not be read is still returned, empty, holding the error.
 * - Formats it writes: "xml" (the document, indented) and "text" (one line per element: its name,
 *   attributes and own text, indented by depth).
 * - ComposerExpand(item, class) copies the child elements of the document's first element whose
 *   class attribute is that class into the item; ComposerClearExpansions removes all such copies.
 *   ComposerNumberOfAppTagsFrom counts the <app> elements whose url attribute is the given url (the
 *   document's app url when none is given). ComposerGetShortNamespaceName gives the prefix the
 *   document declares for a namespace URI.
 * - EncodeFileForXMLOutput/DecodeFileFromXMLInput use base64; FreeRenderedMemory frees the buffers
 *   they and ComposerRenderDocumentToMem return.
 *
 * Strings cross as UTF-16 (CharSet.Unicode) except in the ANSI open-from-memory calls; returned
 * strings stay owned here (a document's until its next call, format texts for good).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <libxml/parser.h>
#include <libxml/tree.h>

#include "../Utf16.h"

/* ---------- documents and their errors ---------- */

typedef struct {
	wchar16 *error; /* last failure, NULL when the last call succeeded */
	wchar16 *text;  /* last string handed out */
	char *appUrl;
} DocumentState;

static char g_expansionMark; /* node->_private of elements made by ComposerExpand */

static DocumentState *State(xmlDocPtr doc)
{
	return (DocumentState *)doc->_private;
}

/* The document of a document or item handle, with its last error cleared. */
static xmlDocPtr Begin(void *handle)
{
	xmlDocPtr doc = handle ? ((xmlNodePtr)handle)->doc : NULL;
	if (doc) {
		free(State(doc)->error);
		State(doc)->error = NULL;
	}
	return doc;
}

static void SetError(xmlDocPtr doc, const char *format, ...)
{
	char message[1024];
	va_list args;
	size_t n;
	va_start(args, format);
	vsnprintf(message, sizeof(message), format, args);
	va_end(args);
	n = strlen(message);
	while (n > 0 && (message[n - 1] == '\n' || message[n - 1] == ' '))
		message[--n] = 0;
	free(State(doc)->error);
	State(doc)->error = Utf8To16(message);
}

static const wchar16 *GiveText(xmlDocPtr doc, const char *text)
{
	free(State(doc)->text);
	State(doc)->text = text ? Utf8To16(text) : NULL;
	return State(doc)->text;
}

/* Attaches state to a parsed document; a failed parse gives an empty document holding the error. */
static xmlDocPtr NewDocument(xmlDocPtr doc, const char *appUrl, const char *source)
{
	int failed = doc == NULL;
	if (failed)
		doc = xmlNewDoc(BAD_CAST "1.0");
	doc->_private = calloc(1, sizeof(DocumentState));
	State(doc)->appUrl = appUrl ? strdup(appUrl) : NULL;
	if (failed) {
		xmlErrorPtr err = xmlGetLastError();
		SetError(doc, "Could not read %s: %s", source, err && err->message ? err->message : "not an XML document");
	}
	return doc;
}

static const int g_parseOptions = XML_PARSE_NOBLANKS | XML_PARSE_NONET | XML_PARSE_NOERROR | XML_PARSE_NOWARNING;

void *ComposerOpen(const wchar16 *filename, const wchar16 *searchPath, const wchar16 *appUrl)
{
	char *path = Utf16To8(filename), *url = Utf16To8(appUrl);
	xmlDocPtr doc;
	xmlResetLastError();
	doc = NewDocument(path ? xmlReadFile(path, NULL, g_parseOptions) : NULL, url, path ? path : "(no file name)");
	free(path);
	free(url);
	return doc;
}

/* The data has no length, only a terminating zero: it is fed to the parser a byte at a time until
   the root element has closed (or the zero byte or an error comes first). */
static xmlDocPtr ParseUnsized(const char *data)
{
	xmlParserCtxtPtr ctxt = xmlCreatePushParserCtxt(NULL, NULL, NULL, 0, NULL);
	xmlDocPtr doc;
	xmlCtxtUseOptions(ctxt, g_parseOptions);
	for (size_t i = 0; data[i] && ctxt->wellFormed && ctxt->instate != XML_PARSER_EPILOG; i++)
		xmlParseChunk(ctxt, data + i, 1, 0);
	xmlParseChunk(ctxt, NULL, 0, 1);
	doc = ctxt->myDoc;
	if (!ctxt->wellFormed) {
		xmlFreeDoc(doc);
		doc = NULL;
	}
	xmlFreeParserCtxt(ctxt);
	return doc;
}

void *ComposerOpenDocumentFromMemory(const char *data, const char *searchPath, const char *appUrl)
{
	xmlResetLastError();
	return NewDocument(ParseUnsized(data), appUrl, "the document in memory");
}

void *ComposerOpenDocumentFromMemory3(void *engine, const char *data, int strLen, const char *searchPath, const char *appUrl)
{
	xmlResetLastError();
	return NewDocument(xmlReadMemory(data, strLen, NULL, NULL, g_parseOptions), appUrl, "the document in memory");
}

void *ComposerOpenDocFromMemSetSafe(void *engine, const char *data, char allowJavaScript)
{
	xmlResetLastError();
	return NewDocument(ParseUnsized(data), NULL, "the document in memory");
}

int ComposerClose(xmlDocPtr doc)
{
	if (!doc)
		return 0;
	free(State(doc)->error);
	free(State(doc)->text);
	free(State(doc)->appUrl);
	free(State(doc));
	xmlFreeDoc(doc);
	return 1;
}

const wchar16 *ComposerGetLastError(xmlDocPtr doc)
{
	return doc ? State(doc)->error : NULL;
}

int ComposerSetAppUrl(xmlDocPtr doc, const wchar16 *url)
{
	if (!Begin(doc))
		return 0;
	free(State(doc)->appUrl);
	State(doc)->appUrl = Utf16To8(url);
	return 1;
}

/* ---------- walking and editing ---------- */

static int IsElementOf(xmlNodePtr node, const char *type)
{
	return node->type == XML_ELEMENT_NODE && (!type || !*type || !strcmp((const char *)node->name, type));
}

static xmlNodePtr FromSibling(xmlNodePtr node, const wchar16 *type)
{
	char *name = Utf16To8(type);
	while (node && !IsElementOf(node, name))
		node = node->next;
	free(name);
	return node;
}

void *ComposerGetFirst(xmlNodePtr item, const wchar16 *type)
{
	return Begin(item) ? FromSibling(item->children, type) : NULL;
}

void *ComposerGetNext(xmlNodePtr item, const wchar16 *type)
{
	return Begin(item) ? FromSibling(item->next, type) : NULL;
}

const wchar16 *ComposerGetProperty(xmlNodePtr item, const wchar16 *propName, const wchar16 **propValue)
{
	xmlDocPtr doc = Begin(item);
	char *name = Utf16To8(propName);
	xmlChar *value = doc && name ? xmlGetProp(item, BAD_CAST name) : NULL;
	*propValue = doc ? GiveText(doc, (const char *)value) : NULL;
	xmlFree(value);
	free(name);
	return *propValue;
}

void *ComposerSetProperty(xmlNodePtr item, const wchar16 *propName, const wchar16 *propValue)
{
	char *name = Utf16To8(propName), *value = Utf16To8(propValue);
	if (Begin(item) && name) {
		if (value)
			xmlSetProp(item, BAD_CAST name, BAD_CAST value);
		else
			xmlUnsetProp(item, BAD_CAST name);
	}
	free(name);
	free(value);
	return item;
}

void *ComposerCreateElement(xmlDocPtr doc, const wchar16 *elemName)
{
	char *name = Utf16To8(elemName);
	xmlNodePtr node = Begin(doc) && name ? xmlNewDocNode(doc, NULL, BAD_CAST name, NULL) : NULL;
	free(name);
	return node;
}

/* Inserts child before the index-th child element of parent; a negative or too large index
   appends. */
void ComposerAddChild(xmlNodePtr parent, xmlNodePtr child, int index)
{
	xmlDocPtr doc = Begin(parent);
	xmlNodePtr at = NULL;
	if (!doc || !child)
		return;
	if (parent->type == XML_DOCUMENT_NODE && xmlDocGetRootElement(doc) && xmlDocGetRootElement(doc) != child) {
		SetError(doc, "The document already has a root element");
		return;
	}
	xmlUnlinkNode(child);
	for (at = parent->children; index >= 0 && at; at = at->next)
		if (at->type == XML_ELEMENT_NODE && index-- == 0)
			break;
	if (at)
		xmlAddPrevSibling(at, child);
	else
		xmlAddChild(parent, child);
}

int ComposerRemoveChild(xmlNodePtr parent, xmlNodePtr child)
{
	xmlDocPtr doc = Begin(parent);
	if (!doc)
		return 0;
	if (!child || child->parent != parent) {
		SetError(doc, "The item to remove is not a child of the given parent");
		return 0;
	}
	xmlUnlinkNode(child);
	xmlFreeNode(child);
	return 1;
}

/* ---------- answers from the document ---------- */

static xmlNodePtr FindByAttribute(xmlNodePtr node, const char *type, const char *attribute, const char *value, int *count)
{
	for (; node; node = node->next) {
		xmlNodePtr found;
		if (IsElementOf(node, type)) {
			xmlChar *v = xmlGetProp(node, BAD_CAST attribute);
			int match = v && value && !strcmp((const char *)v, value);
			xmlFree(v);
			if (match && !count)
				return node;
			if (match)
				(*count)++;
		}
		if ((found = FindByAttribute(node->children, type, attribute, value, count)) != NULL)
			return found;
	}
	return NULL;
}

int ComposerExpand(xmlNodePtr item, const wchar16 *expandClass)
{
	xmlDocPtr doc = Begin(item);
	char *name = Utf16To8(expandClass);
	xmlNodePtr source, last, node;
	int copies = 0;
	if (!doc) {
		free(name);
		return 0;
	}
	source = FindByAttribute(doc->children, NULL, "class", name, NULL);
	if (!source) {
		SetError(doc, "No element of class %s to expand", name ? name : "");
		free(name);
		return 0;
	}
	free(name);
	last = source->last;
	for (node = source->children; node; node = node->next) {
		if (node->type == XML_ELEMENT_NODE) {
			xmlNodePtr copy = xmlDocCopyNode(node, doc, 1);
			copy->_private = &g_expansionMark;
			xmlAddChild(item, copy);
			copies++;
		}
		if (node == last)
			break;
	}
	return copies;
}

static void RemoveExpansions(xmlNodePtr node)
{
	while (node) {
		xmlNodePtr next = node->next;
		if (node->_private == &g_expansionMark) {
			xmlUnlinkNode(node);
			xmlFreeNode(node);
		} else if (node->type == XML_ELEMENT_NODE)
			RemoveExpansions(node->children);
		node = next;
	}
}

void ComposerClearExpansions(xmlDocPtr doc)
{
	if (Begin(doc))
		RemoveExpansions(doc->children);
}

int ComposerNumberOfAppTagsFrom(xmlDocPtr doc, const wchar16 *url)
{
	char *value = Utf16To8(url);
	int count = 0;
	if (Begin(doc))
		FindByAttribute(doc->children, "app", "url", value ? value : State(doc)->appUrl, &count);
	free(value);
	return count;
}

static xmlNsPtr FindNamespace(xmlNodePtr node, const char *href)
{
	for (; node; node = node->next) {
		xmlNsPtr ns, found;
		if (node->type != XML_ELEMENT_NODE)
			continue;
		for (ns = node->nsDef; ns; ns = ns->next)
			if (ns->href && !strcmp((const char *)ns->href, href))
				return ns;
		if ((found = FindNamespace(node->children, href)) != NULL)
			return found;
	}
	return NULL;
}

int ComposerGetShortNamespaceName(xmlDocPtr doc, const wchar16 *inLongNamespace, const wchar16 **outShortNamespace)
{
	char *href = Utf16To8(inLongNamespace);
	xmlNsPtr ns = Begin(doc) && href ? FindNamespace(doc->children, href) : NULL;
	free(href);
	*outShortNamespace = ns ? GiveText(doc, ns->prefix ? (const char *)ns->prefix : "") : NULL;
	return ns != NULL;
}

/* ---------- formats and rendering ---------- */

static const char *g_infoTypes[] = {"format_name", "format_description", "format_file_select", "format_short_description"};
#define NUM_INFO_TYPES 4

static const char *g_formats[][NUM_INFO_TYPES] = {
	{"xml", "XML Document (*.xml)", "*.xml", "XML"},
	{"text", "Text Rendering (*.txt, *.text)", "*.txt;*.text", "Text"},
};
#define NUM_FORMATS ((int)(sizeof(g_formats) / sizeof(g_formats[0])))

static wchar16 *g_infoTypeTexts[NUM_INFO_TYPES];
static wchar16 *g_formatTexts[NUM_FORMATS][NUM_INFO_TYPES];

static int InfoType(const wchar16 *infoType)
{
	char *name = Utf16To8(infoType);
	int found = -1;
	for (int i = 0; name && i < NUM_INFO_TYPES; i++)
		if (!strcmp(name, g_infoTypes[i]))
			found = i;
	free(name);
	return found;
}

int ComposerGetNumInfoTypes(void)
{
	return NUM_INFO_TYPES;
}

const wchar16 *ComposerGetInfoType(int index)
{
	if (index < 0 || index >= NUM_INFO_TYPES)
		return NULL;
	if (!g_infoTypeTexts[index])
		g_infoTypeTexts[index] = Utf8To16(g_infoTypes[index]);
	return g_infoTypeTexts[index];
}

int ComposerGetNumInfo(const wchar16 *infoType)
{
	return InfoType(infoType) >= 0 ? NUM_FORMATS : 0;
}

int ComposerGetInfo(int index, const wchar16 *infoType, const wchar16 **outInfo)
{
	int type = InfoType(infoType);
	*outInfo = NULL;
	if (type < 0 || index < 0 || index >= NUM_FORMATS)
		return 0;
	if (!g_formatTexts[index][type])
		g_formatTexts[index][type] = Utf8To16(g_formats[index][type]);
	*outInfo = g_formatTexts[index][type];
	return 1;
}

int ComposerGetNumDepricatedFormats(void)
{
	return 0;
}

static void RenderText(xmlBufferPtr out, xmlNodePtr node, int depth)
{
	for (; node; node = node->next) {
		if (node->type != XML_ELEMENT_NODE)
			continue;
		for (int i = 0; i < depth; i++)
			xmlBufferCCat(out, "  ");
		xmlBufferCat(out, node->name);
		for (xmlAttrPtr attr = node->properties; attr; attr = attr->next) {
			xmlChar *value = xmlNodeGetContent((xmlNodePtr)attr);
			xmlBufferCCat(out, " ");
			xmlBufferCat(out, attr->name);
			xmlBufferCCat(out, "=\"");
			xmlBufferCat(out, value);
			xmlBufferCCat(out, "\"");
			xmlFree(value);
		}
		for (xmlNodePtr text = node->children; text; text = text->next)
			if ((text->type == XML_TEXT_NODE || text->type == XML_CDATA_SECTION_NODE) && !xmlIsBlankNode(text)) {
				xmlBufferCCat(out, ": ");
				xmlBufferCat(out, text->content);
				break;
			}
		xmlBufferCCat(out, "\n");
		RenderText(out, node->children, depth + 1);
	}
}

/* Renders the document in the named format into a malloc'd buffer; NULL (and the error set) on
   failure. */
static char *Render(xmlDocPtr doc, const wchar16 *formatName, int *length)
{
	char *name = Utf16To8(formatName), *result = NULL;
	int format = -1;
	for (int i = 0; name && i < NUM_FORMATS; i++)
		if (!strcasecmp(name, g_formats[i][0]))
			format = i;
	if (format < 0)
		SetError(doc, "Unknown format: %s", name ? name : "");
	else if (!xmlDocGetRootElement(doc))
		SetError(doc, "The document is empty");
	else if (format == 0) {
		xmlChar *mem = NULL;
		xmlDocDumpFormatMemoryEnc(doc, &mem, length, "UTF-8", 1);
		result = malloc(*length + 1);
		memcpy(result, mem, *length + 1);
		xmlFree(mem);
	} else {
		xmlBufferPtr out = xmlBufferCreate();
		RenderText(out, doc->children, 0);
		*length = xmlBufferLength(out);
		result = malloc(*length + 1);
		memcpy(result, xmlBufferContent(out), *length + 1);
		xmlBufferFree(out);
	}
	free(name);
	return result;
}

int ComposerRenderDocument(xmlDocPtr doc, const wchar16 *outputFilename, const wchar16 *formatName,
	const wchar16 *tempDir, int tempFileLifeTimeInSeconds, const wchar16 *serverPath)
{
	char *path = Utf16To8(outputFilename), *data;
	int length = 0, written = 0;
	FILE *file;
	if (!Begin(doc)) {
		free(path);
		return 0;
	}
	data = Render(doc, formatName, &length);
	if (data) {
		file = path ? fopen(path, "wb") : NULL;
		written = file && fwrite(data, 1, length, file) == (size_t)length;
		if (file && fclose(file) != 0)
			written = 0;
		if (!written)
			SetError(doc, "Could not write %s", path ? path : "(no file name)");
		free(data);
	}
	free(path);
	return written;
}

int ComposerRenderDocumentToMem(xmlDocPtr doc, char **outBuf, int *outLen, const wchar16 *formatName,
	const wchar16 *tempDir, int tempFileLifeTimeInSeconds, const wchar16 *serverPath)
{
	*outBuf = NULL;
	*outLen = 0;
	if (!Begin(doc))
		return 0;
	*outBuf = Render(doc, formatName, outLen);
	return *outBuf != NULL;
}

void FreeRenderedMemory(void *outBufPtr)
{
	free(outBufPtr);
}

/* ---------- base64 ---------- */

static const char g_base64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

int EncodeFileForXMLOutput(const unsigned char *inDataBuff, int origDataLen, char **outBufPtr)
{
	char *out = malloc((origDataLen + 2) / 3 * 4 + 1);
	int o = 0;
	for (int i = 0; i < origDataLen; i += 3) {
		uint32_t v = inDataBuff[i] << 16;
		if (i + 1 < origDataLen)
			v |= inDataBuff[i + 1] << 8;
		if (i + 2 < origDataLen)
			v |= inDataBuff[i + 2];
		out[o++] = g_base64[(v >> 18) & 63];
		out[o++] = g_base64[(v >> 12) & 63];
		out[o++] = i + 1 < origDataLen ? g_base64[(v >> 6) & 63] : '=';
		out[o++] = i + 2 < origDataLen ? g_base64[v & 63] : '=';
	}
	out[o] = 0;
	*outBufPtr = out;
	return o;
}

/* Decodes encodedLen characters (others than the base64 alphabet are skipped) into a buffer of
   origDataLen bytes. */
void DecodeFileFromXMLInput(const char *inEncodedBuff, int encodedLen, int origDataLen, unsigned char **outDataPtr)
{
	unsigned char *out = calloc(origDataLen > 0 ? origDataLen : 1, 1);
	uint32_t v = 0;
	int bits = 0, o = 0;
	for (int i = 0; i < encodedLen && inEncodedBuff[i] && inEncodedBuff[i] != '='; i++) {
		const char *p = strchr(g_base64, inEncodedBuff[i]);
		if (!p)
			continue;
		v = (v << 6) | (uint32_t)(p - g_base64);
		bits += 6;
		if (bits >= 8) {
			bits -= 8;
			if (o < origDataLen)
				out[o++] = (unsigned char)(v >> bits);
		}
	}
	*outDataPtr = out;
}
