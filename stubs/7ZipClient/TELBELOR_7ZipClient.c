/*
 * Stand-in for TELBELOR_7ZipClient.Dll, the suite's native 7-Zip client that
 * TaldaRio._7ZipClient._7ZipClientAPI calls (Extract7zFile, Enumerate7zFile).
 * Written over libarchive. Strings cross as UTF-16 (CharSet.Unicode); wchar_t is
 * 4 bytes under Mono here, so they are handled as uint16_t and converted to UTF-8
 * (stubs/Utf16.h); paths may be written with Windows' backslashes.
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
#include "../Utf16.h"

typedef int (*CallbackProgress)(void *userData, double dPercentProgress);
typedef int (*CallbackCurrentFile)(void *userData, const uint16_t *pFile);

#define ERROR_CHARS 255

/* A path as a malloc'd UTF-8 string, Windows' backslashes turned into '/'. */
static char *PathToUtf8(const uint16_t *pPath)
{
	char *pOut = Utf16To8(pPath);
	for (char *p = pOut; *p; p++) {
		if (*p == '\\')
			*p = '/';
	}
	return pOut;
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
	wchar16 *pWide = Utf8To16(buffer);
	size_t n = Length16(pWide);
	if (n > ERROR_CHARS)
		n = ERROR_CHARS;
	memcpy(pError, pWide, n * sizeof(wchar16));
	pError[n] = 0;
	free(pWide);
}

static void ReportFile(CallbackCurrentFile pCallbackCurrentFile, void *userData, const char *pPath)
{
	if (pCallbackCurrentFile == NULL)
		return;
	wchar16 *pWide = Utf8To16(pPath);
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
	char *pDest = PathToUtf8(strDestFolder);
	char *p7zFile = PathToUtf8(str7zFile);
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
	char *p7zFile = PathToUtf8(str7zFile);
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
