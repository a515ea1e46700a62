/*
 * Tests the file-list delete, the directory copy and the set-associative cache on real folders
 * made by CompressionTests.NewFolder. Progress is captured by CompressionTests.RecordingProgress,
 * whose m_nCancelAfter makes it ask to cancel after a given number of reports, and the tests check
 * both what changed on disk and the sequence of progress fractions and texts. The cache test first
 * uses a single row to see which entry is replaced, then a large cache to see that every key is
 * found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TaldaRio;
using TaldaRio._7ZipClient;
using TaldaRio.DirectoryCopy;
using Xunit;

namespace Tests
{
    public class FileToolsTests
    {
        /// <summary>
        /// Creates any missing folders on the way and returns the full path for later checks.
        /// </summary>
        private static string Write(string strFolder, string strRelative, string strText)
        {
            string strFile = Path.Combine(strFolder, strRelative);
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            File.WriteAllText(strFile, strText);
            return strFile;
        }

        [Fact]
        public void DeleteFileListDeletesFilesAndEmptiedFolders()
        {
            string strRoot = CompressionTests.NewFolder("delete");
            // Four listed files: one at the root, two in sub and its subfolder deeper, and one in
            // mixed beside an unlisted file.
            List<string> listFiles = new List<string> {
                Write(strRoot, "a.txt", "a"), Write(strRoot, "sub/b.txt", "b"),
                Write(strRoot, "sub/deeper/c.txt", "c"), Write(strRoot, "mixed/d.txt", "d") };
            string strKept = Write(strRoot, "mixed/keep.txt", "keep");
            CompressionTests.RecordingProgress progress = new CompressionTests.RecordingProgress();

            DeleteFileList.Delete(strRoot, listFiles, progress);

            Assert.False(listFiles.Any(File.Exists));
            // sub and deeper held only listed files, so both are removed; mixed still holds
            // keep.txt and stays.
            Assert.False(Directory.Exists(Path.Combine(strRoot, "sub")));
            Assert.True(File.Exists(strKept));
            // One fraction per file, i/4 for i from 0 to 3, for the four files.
            Assert.Equal(new[] { 0.0, 0.25, 0.5, 0.75 }, progress.m_listProgress);
            Assert.Equal(new[] { "Deleting Files", "Deleting Folders" }, progress.m_listText);
        }

        [Fact]
        public void DeleteFileListStopsOnCancelAndReportsErrorsThroughTheDialog()
        {
            // A true answer from SetProgress ends the file loop; emptied folders are still removed.
            string strRoot = CompressionTests.NewFolder("deletecancel");
            List<string> listFiles = new List<string> { Write(strRoot, "one/a.txt", "a"), Write(strRoot, "two/b.txt", "b") };
            DeleteFileList.Delete(strRoot, listFiles, new CompressionTests.RecordingProgress { m_nCancelAfter = 1 });
            // Only a.txt was deleted before the cancel, yet its emptied folder was still removed.
            Assert.False(Directory.Exists(Path.Combine(strRoot, "one")));
            Assert.True(File.Exists(listFiles[1]));

            // The dialog overload: the worker closes the Progress window itself.
            using (Form owner = new Form())
                DeleteFileList.Delete(strRoot, listFiles, owner);
            Assert.False(Directory.Exists(strRoot));

            // The worker's exception comes back on the caller's thread once the dialog is closed.
            Assert.Throws<DirectoryNotFoundException>(() => DeleteFileList.Delete(strRoot, new List<string>(), (IWin32Window)null));
        }

        [Fact]
        public void DirectoryCopyCopiesTheTreeAndStopsOnCancel()
        {
            string strFolder = CompressionTests.NewFolder("copy");
            string strSource = Path.Combine(strFolder, "source");
            Write(strSource, "a.txt", "new a");
            Write(strSource, "sub/b.txt", "b");
            Directory.CreateDirectory(Path.Combine(strSource, "empty"));
            string strDest = Path.Combine(strFolder, "dest");
            Write(strDest, "a.txt", "old a");
            List<string> listCopied = new List<string>();
            CompressionTests.RecordingProgress progress = new CompressionTests.RecordingProgress();

            DirectoryCopy.Copy(strSource, strDest, listCopied, progress);

            // A file already in the destination is overwritten.
            Assert.Equal("new a", File.ReadAllText(Path.Combine(strDest, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(strDest, "sub", "b.txt")));
            Assert.True(Directory.Exists(Path.Combine(strDest, "empty")));
            // Only files are listed, not folders; the list is sorted because the copy order isn't
            // fixed by the test.
            Assert.Equal(new[] { Path.Combine(strDest, "a.txt"), Path.Combine(strDest, "sub", "b.txt") }, listCopied.OrderBy(s => s));
            Assert.Contains("Copying: a.txt", progress.m_listText);
            // Two files give three fractions: 0, 0.5 and 1.
            Assert.Equal(new[] { 0.0, 0.5, 1.0 }, progress.m_listProgress);

            // Silent installs pass no progress.
            DirectoryCopy.Copy(strSource, Path.Combine(strFolder, "silent"), new List<string>(), null);
            Assert.True(File.Exists(Path.Combine(strFolder, "silent", "sub", "b.txt")));

            // Asked to cancel before the second file: only the first is copied.
            List<string> listCancelled = new List<string>();
            DirectoryCopy.Copy(strSource, Path.Combine(strFolder, "cancel"), listCancelled, new CompressionTests.RecordingProgress { m_nCancelAfter = 2 });
            // The copied list and the destination folder each hold the one file copied.
            Assert.Single(listCancelled);
            Assert.Single(Directory.GetFiles(Path.Combine(strFolder, "cancel"), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void SetAssociateCacheKeepsRecentlyUsedEntries()
        {
            // 1 total / 2 per bucket gives a single row of two slots, so every key shares it.
            SetAssociateCache cache = new SetAssociateCache(1, 2);
            cache.Enter("a", 1);
            cache.Enter("b", 2);
            Assert.Equal(2, cache.Fetch("b"));
            Assert.Equal(1, cache.Fetch("a"));
            // "a" was just used, so "c" takes the slot of "b".
            cache.Enter("c", 3);
            Assert.True(cache.Present("a"));
            Assert.False(cache.Present("b"));
            Assert.Equal(3, cache.Fetch("c"));
            // A null value isn't stored, so the key stays absent.
            cache.Enter("d", null);
            Assert.False(cache.Present("d"));

            cache.Clear();
            Assert.False(cache.Present("a"));
            // After Clear, Fetch of a missing key returns null.
            Assert.Null(cache.Fetch("c"));

            // Many keys spread over the rows of a larger cache all stay found while it has room.
            SetAssociateCache big = new SetAssociateCache(1000, 8);
            // 100 keys use only part of the cache's room, so none should be evicted.
            for (int i = 0; i < 100; i++)
                big.Enter(i, "v" + i);
            Assert.All(Enumerable.Range(0, 100), i => Assert.Equal("v" + i, big.Fetch(i)));
        }
    }
}
