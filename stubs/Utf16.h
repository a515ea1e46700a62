/*
 * UTF-16 text helpers shared by the C stand-ins in stubs/: the .NET side passes CharSet.Unicode
 * strings as UTF-16, while wchar_t is 4 bytes on Linux, so strings are handled as uint16_t.
 */
#ifndef STUBS_UTF16_H
#define STUBS_UTF16_H
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

static inline size_t Length16(const wchar16 *s)
{
	size_t n = 0;
	while (s && s[n])
		n++;
	return n;
}

static inline wchar16 *Utf8To16(const char *s)
{
	size_t n = strlen(s), i = 0, o = 0;
	wchar16 *out = malloc((n + 1) * sizeof(wchar16));
	while (i < n) {
		unsigned char c = (unsigned char)s[i];
		uint32_t cp;
		int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		cp = extra == 3 ? c & 0x07 : extra == 2 ? c & 0x0F : extra == 1 ? c & 0x1F : c;
		for (i++; extra > 0 && i < n; extra--, i++)
			cp = (cp << 6) | ((unsigned char)s[i] & 0x3F);
		if (cp >= 0x10000) {
			cp -= 0x10000;
			out[o++] = (wchar16)(0xD800 | (cp >> 10));
			out[o++] = (wchar16)(0xDC00 | (cp & 0x3FF));
		} else
			out[o++] = (wchar16)cp;
	}
	out[o] = 0;
	return out;
}

/* The first n units of s as UTF-8. */
static inline char *Utf16To8N(const wchar16 *s, size_t n)
{
	char *out = malloc(n * 3 + 1);
	size_t o = 0;
	for (size_t i = 0; i < n; i++) {
		uint32_t cp = s[i];
		if (cp >= 0xD800 && cp < 0xDC00 && i + 1 < n)
			cp = 0x10000 + ((cp - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (cp < 0x80)
			out[o++] = (char)cp;
		else if (cp < 0x800) {
			out[o++] = (char)(0xC0 | (cp >> 6));
			out[o++] = (char)(0x80 | (cp & 0x3F));
		} else if (cp < 0x10000) {
			out[o++] = (char)(0xE0 | (cp >> 12));
			out[o++] = (char)(0x80 | ((cp >> 6) & 0x3F));
			out[o++] = (char)(0x80 | (cp & 0x3F));
		} else {
			out[o++] = (char)(0xF0 | (cp >> 18));
			out[o++] = (char)(0x80 | ((cp >> 12) & 0x3F));
			out[o++] = (char)(0x80 | ((cp >> 6) & 0x3F));
			out[o++] = (char)(0x80 | (cp & 0x3F));
		}
	}
	out[o] = 0;
	return out;
}

/* UTF-16 to UTF-8; NULL stays NULL. */
static inline char *Utf16To8(const wchar16 *s)
{
	return s ? Utf16To8N(s, Length16(s)) : NULL;
}

#endif
