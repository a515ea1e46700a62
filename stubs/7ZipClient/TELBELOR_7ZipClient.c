/*
 * Stand-in for TELBELOR_7ZipClient.Dll, the suite's native 7-Zip client that
 * TaldaRio._7ZipClient._7ZipClientAPI calls (Extract7zFile, Enumerate7zFile).
 * Written over libarchive. Strings cross as UTF-16 (CharSet.Unicode); wchar_t is
 * 4 bytes under Mono here, so they are handled as uint16_t and converted to UTF-8.
 * Returns non-zero on success; on failure returns 0 and writes the message into
 * pError (a StringBuilder(256): at most 255 characters and a NUL).
 */
#include <archive.h>
#include <archive_entry.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <errno.h>

typedef int (*CallbackProgress)(void *userData, double dPercentProgress);
typedef int (*CallbackCurrentFile)(void *userData, const uint16_t *pFile);

#define ERROR_CHARS 255

/* UTF-16 to a malloc'd UTF-8 string. */
static char *Utf16ToUtf8(const uint16_t *pText)
{
	size_t nLen = 0;
	while (pText[nLen])
		nLen++;
	char *pOut = malloc(nLen * 3 + 1);
	char *p = pOut;
	for (size_t i = 0; i < nLen; i++) {
		uint32_t c = pText[i];
		if (c >= 0xD800 && c < 0xDC00 && pText[i + 1] >= 0xDC00 && pText[i + 1] < 0xE000) {
			c = 0x10000 + ((c - 0xD800) << 10) + (pText[i + 1] - 0xDC00);
			i++;
		}
		if (c < 0x80) {
			*p++ = (char)c;
		} else if (c < 0x800) {
			*p++ = (char)(0xC0 | (c >> 6));
			*p++ = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			*p++ = (char)(0xE0 | (c >> 12));
			*p++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		} else {
			*p++ = (char)(0xF0 | (c >> 18));
			*p++ = (char)(0x80 | ((c >> 12) & 0x3F));
			*p++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*p = 0;
	return pOut;
}

/* UTF-8 to UTF-16, writing at most nMax units and a NUL into pOut. */
static void Utf8ToUtf16(const char *pText, uint16_t *pOut, size_t nMax)
{
	const unsigned char *p = (const unsigned char *)pText;
	size_t n = 0;
	while (*p && n < nMax) {
		uint32_t c = *p++;
		int nMore = 0;
		if (c >= 0xF0) {
			c &= 0x07;
			nMore = 3;
		} else if (c >= 0xE0) {
			c &= 0x0F;
			nMore = 2;
		} else if (c >= 0xC0) {
			c &= 0x1F;
			nMore = 1;
		}
		for (; nMore > 0 && (*p & 0xC0) == 0x80; nMore--)
			c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000) {
			if (n + 2 > nMax)
				break;
			c -= 0x10000;
			pOut[n++] = (uint16_t)(0xD800 + (c >> 10));
			pOut[n++] = (uint16_t)(0xDC00 + (c & 0x3FF));
		} else {
			pOut[n++] = (uint16_t)c;
		}
	}
	pOut[n] = 0;
}

static void SetError(uint16_t *pError, const char *pMessage, const char *pDetail)
{
	char buffer[1024];
	if (pError == NULL)
		return;
	if (pDetail != NULL)
		snprintf(buffer, sizeof buffer, "%s: %s", pMessage, pDetail);
	else
		snprintf(buffer, sizeof buffer, "%s", pMessage);
	Utf8ToUtf16(buffer, pError, ERROR_CHARS);
}

static void ReportFile(CallbackCurrentFile pCallbackCurrentFile, void *userData, const char *pPath)
{
	if (pCallbackCurrentFile == NULL)
		return;
	size_t nLen = strlen(pPath);
	uint16_t *pWide = malloc((nLen + 1) * sizeof(uint16_t));
	Utf8ToUtf16(pPath, pWide, nLen);
	pCallbackCurrentFile(userData, pWide);
	free(pWide);
}

static struct archive *OpenArchive(const char *p7zFile, uint16_t *pError)
{
	struct archive *a = archive_read_new();
	archive_read_support_format_7zip(a);
	if (archive_read_open_filename(a, p7zFile, 65536) != ARCHIVE_OK) {
		SetError(pError, "Cannot open archive", archive_error_string(a));
		archive_read_free(a);
		return NULL;
	}
	return a;
}

/* Creates strFolder and its parents. */
static int MakeFolders(char *pFolder)
{
	for (char *p = pFolder + 1; *p; p++) {
		if (*p == '/') {
			*p = 0;
			int nResult = mkdir(pFolder, 0777);
			*p = '/';
			if (nResult != 0 && errno != EEXIST)
				return 0;
		}
	}
	return mkdir(pFolder, 0777) == 0 || errno == EEXIST;
}

int Extract7zFile(const uint16_t *strDestFolder, const uint16_t *str7zFile,
		CallbackProgress pCallbackProgress, CallbackCurrentFile pCallbackCurrentFile,
		void *bitbucket2, uint16_t *pError)
{
	char *pDest = Utf16ToUtf8(strDestFolder);
	char *p7zFile = Utf16ToUtf8(str7zFile);
	struct archive *a = NULL, *disk = NULL;
	struct archive_entry *entry;
	int64_t nTotal = 0, nDone = 0;
	int bOk = 0, nResult;

	/* A first pass sums the entry sizes so progress can be given as a share of the bytes. */
	if ((a = OpenArchive(p7zFile, pError)) == NULL)
		goto done;
	while ((nResult = archive_read_next_header(a, &entry)) == ARCHIVE_OK)
		nTotal += archive_entry_size(entry);
	if (nResult != ARCHIVE_EOF) {
		SetError(pError, "Cannot read archive", archive_error_string(a));
		goto done;
	}
	archive_read_free(a);
	a = NULL;

	if (!MakeFolders(pDest)) {
		SetError(pError, "Cannot create folder", pDest);
		goto done;
	}
	if ((a = OpenArchive(p7zFile, pError)) == NULL)
		goto done;
	disk = archive_write_disk_new();
	archive_write_disk_set_options(disk, ARCHIVE_EXTRACT_TIME | ARCHIVE_EXTRACT_SECURE_NODOTDOT | ARCHIVE_EXTRACT_SECURE_SYMLINKS);
	archive_write_disk_set_standard_lookup(disk);

	if (pCallbackProgress != NULL)
		pCallbackProgress(bitbucket2, 0.0);
	while ((nResult = archive_read_next_header(a, &entry)) == ARCHIVE_OK) {
		const char *pName = archive_entry_pathname(entry);
		ReportFile(pCallbackCurrentFile, bitbucket2, pName);

		char *pFull = malloc(strlen(pDest) + strlen(pName) + 2);
		sprintf(pFull, "%s/%s", pDest, pName);
		archive_entry_set_pathname(entry, pFull);
		free(pFull);
		if (archive_write_header(disk, entry) < ARCHIVE_WARN) {
			SetError(pError, "Cannot extract", archive_error_string(disk));
			goto done;
		}

		const void *pBlock;
		size_t nSize;
		int64_t nOffset;
		while ((nResult = archive_read_data_block(a, &pBlock, &nSize, &nOffset)) == ARCHIVE_OK) {
			if (archive_write_data_block(disk, pBlock, nSize, nOffset) < ARCHIVE_WARN) {
				SetError(pError, "Cannot write", archive_error_string(disk));
				goto done;
			}
			nDone += nSize;
			if (pCallbackProgress != NULL && nTotal > 0)
				pCallbackProgress(bitbucket2, (double)nDone / (double)nTotal);
		}
		if (nResult != ARCHIVE_EOF) {
			SetError(pError, "Cannot read archive", archive_error_string(a));
			goto done;
		}
		if (archive_write_finish_entry(disk) < ARCHIVE_WARN) {
			SetError(pError, "Cannot extract", archive_error_string(disk));
			goto done;
		}
	}
	if (nResult != ARCHIVE_EOF) {
		SetError(pError, "Cannot read archive", archive_error_string(a));
		goto done;
	}
	if (pCallbackProgress != NULL)
		pCallbackProgress(bitbucket2, 1.0);
	bOk = 1;

done:
	if (disk != NULL)
		archive_write_free(disk);
	if (a != NULL)
		archive_read_free(a);
	free(pDest);
	free(p7zFile);
	return bOk;
}

int Enumerate7zFile(const uint16_t *str7zFile, CallbackCurrentFile pCallbackCurrentFile,
		void *bitbucket2, uint16_t *pError)
{
	char *p7zFile = Utf16ToUtf8(str7zFile);
	struct archive *a;
	struct archive_entry *entry;
	int bOk = 0, nResult;

	if ((a = OpenArchive(p7zFile, pError)) != NULL) {
		while ((nResult = archive_read_next_header(a, &entry)) == ARCHIVE_OK)
			ReportFile(pCallbackCurrentFile, bitbucket2, archive_entry_pathname(entry));
		if (nResult == ARCHIVE_EOF)
			bOk = 1;
		else
			SetError(pError, "Cannot read archive", archive_error_string(a));
		archive_read_free(a);
	}
	free(p7zFile);
	return bOk;
}
