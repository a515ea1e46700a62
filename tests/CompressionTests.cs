/*
 * Two archive paths are checked here. Un7Zip.DoUn7Zip unpacks .7z files built during the test with
 * the 7z command-line tool, reporting either to an IProgress or through a dialog over an owner
 * window. CompressionEngine creates zip files, with a comment and an exclusion pattern, lists
 * them, and extracts either everything or one entry by index. RecordingProgress keeps every text
 * and progress value a worker sends, so the tests can check message wording, range and final
 * value. Each test works in its own new temp folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DotNetZipCompression;
using TaldaRio._7ZipClient;
using Xunit;

namespace Tests
{
    public class CompressionTests
    {
        /// <summary>Records what a worker reports.</summary>
        internal class RecordingProgress : IProgress
        {
            /// <summary>
            /// Every text passed to either SetText overload, in order.
            /// </summary>
            public List<string> m_listText = new List<string>();
            /// <summary>
            /// Every value passed to SetProgress, in order.
            /// </summary>
            public List<double> m_listProgress = new List<double>();
            /// <summary>
            /// SetProgress starts returning true once this many values have been recorded;
            /// int.MaxValue keeps it false for any run these tests make.
            /// </summary>
            public int m_nCancelAfter = int.MaxValue;

            /// <summary>
            /// Both SetText overloads record the text and always return false; bForce is ignored.
            /// </summary>
            public bool SetText(string strText, bool bForce) { m_listText.Add(strText); return false; }
            public bool SetText(string strText) { return SetText(strText, false); }
            public bool SetProgress(double dProgress) { m_listProgress.Add(dProgress); return m_listProgress.Count >= m_nCancelAfter; }
            /// <summary>
            /// Always returns false.
            /// </summary>
            public bool RequestCancel() { return false; }
        }

        internal static string NewFolder(string strPrefix)
        {
            // The prefix names the test, and the Guid keeps parallel or repeated runs apart.
            string strFolder = Path.Combine(Path.GetTempPath(), strPrefix + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        /// <summary>A .7z made with p7zip's 7z holding a.txt and sub/b.txt.</summary>
        private static string Make7z(string strFolder)
        {
            string strSource = Path.Combine(strFolder, "source");
            Directory.CreateDirectory(Path.Combine(strSource, "sub"));
            File.WriteAllText(Path.Combine(strSource, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(strSource, "sub", "b.txt"), new string('b', 100000));
            string str7z = Path.Combine(strFolder, "data.7z");
            // "a" adds files and -bd turns off 7z's progress indicator; archiving "." from inside
            // source stores a.txt and sub/b.txt with relative paths.
            ProcessStartInfo info = new ProcessStartInfo("7z", "a -bd \"" + str7z + "\" .") { WorkingDirectory = strSource, UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                // The output is read to the end before WaitForExit, so a full pipe buffer cannot
                // leave 7z blocked while the test waits for it.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            return str7z;
        }

        [Fact]
        public void Un7ZipExtractsWithProgress()
        {
            string strFolder = NewFolder("un7zip");
            string str7z = Make7z(strFolder);
            // Neither out nor deep exists yet, so DoUn7Zip has to create the whole destination
            // path.
            string strDest = Path.Combine(strFolder, "out", "deep");
            List<string> listFiles = new List<string>();
            RecordingProgress progress = new RecordingProgress();

            // The archive as a product ini written on Windows names it.
            Un7Zip.DoUn7Zip(strDest, strFolder + "\\data.7z", listFiles, progress);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(strDest, "a.txt")));
            Assert.Equal(100000, new FileInfo(Path.Combine(strDest, "sub", "b.txt")).Length);
            // listFiles gets the full destination path of each extracted file.
            Assert.Contains(Path.Combine(strDest, "sub", "b.txt"), listFiles);
            Assert.Contains("Unzipping: a.txt", progress.m_listText);
            // Every reported value lies between 0 and 1, and the last one is exactly 1.0.
            Assert.All(progress.m_listProgress, d => Assert.InRange(d, 0.0, 1.0));
            Assert.Equal(1.0, progress.m_listProgress.Last());
        }

        [Fact]
        public void Un7ZipWithDialogExtractsAndBadArchiveThrows()
        {
            string strFolder = NewFolder("un7zipdlg");
            string str7z = Make7z(strFolder);
            string strDest = Path.Combine(strFolder, "out");
            List<string> listFiles = new List<string>();

            // The worker closes the dialog itself with SafeClose.
            using (Form owner = new Form())
                Un7Zip.DoUn7Zip(strDest, str7z, listFiles, owner);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(strDest, "a.txt")));
            Assert.Contains(Path.Combine(strDest, "a.txt"), listFiles);

            string strBad = Path.Combine(strFolder, "bad.7z");
            File.WriteAllText(strBad, "not an archive");
            // The casts on null pick the IProgress or the IWin32Window overload; with either, a
            // bad or missing archive throws Exception rather than returning.
            Exception ex = Assert.Throws<Exception>(() => Un7Zip.DoUn7Zip(strDest, strBad, new List<string>(), (IProgress)null));
            Assert.NotEmpty(ex.Message);
            ex = Assert.Throws<Exception>(() => Un7Zip.DoUn7Zip(strDest, Path.Combine(strFolder, "missing.7z"), new List<string>(), (IWin32Window)null));
            // For a missing archive the message names the file.
            Assert.Contains("missing.7z", ex.Message);
        }

        [Fact]
        public void CompressionEngineCompressesListsExtractsAndKeepsTheComment()
        {
            string strFolder = NewFolder("zip");
            string strSource = Path.Combine(strFolder, "source");
            Directory.CreateDirectory(Path.Combine(strSource, "sub"));
            File.WriteAllText(Path.Combine(strSource, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(strSource, "sub", "b.log"), "beta");
            string strZip = Path.Combine(strFolder, "data.zip");
            List<string> listMessages = new List<string>();

            // Compress returns true on success and reports through the callback, including "Saved
            // all files to zip".
            Assert.True(CompressionEngine.Compress(strZip, strSource, "the comment", s => listMessages.Add(s)));
            Assert.Contains("Saved all files to zip", listMessages);
            Assert.True(CompressionEngine.IsFormatSupported(strZip));

            string strComment = null;
            // The ref argument receives the archive comment; entries in subfolders are listed with
            // a backslash, as sub\b.log.
            string[] arrEntries = CompressionEngine.List(strZip, ref strComment);
            Assert.Equal("the comment", strComment);
            Assert.Equal("the comment", CompressionEngine.GetArchiveComment(strZip));
            Assert.Contains("a.txt", arrEntries);
            Assert.Contains("sub\\b.log", arrEntries);

            string strDest = Path.Combine(strFolder, "out");
            listMessages.Clear();
            CompressionEngine.Extract(strZip, strDest, s => listMessages.Add(s));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(strDest, "sub", "b.log")));
            Assert.Contains("Extracted all files from zip", listMessages);

            int nIndex = Array.IndexOf(arrEntries, "a.txt");
            // Extract with only an index returns that entry's bytes; an index one past the end
            // returns an empty array rather than throwing.
            Assert.Equal("alpha", System.Text.Encoding.ASCII.GetString(CompressionEngine.Extract(strZip, nIndex)));
            Assert.Empty(CompressionEngine.Extract(strZip, arrEntries.Length));
            string strOne = Path.Combine(strFolder, "one");
            // Extract with a folder and an index writes just that entry, so a.txt is the only file
            // in the folder.
            CompressionEngine.Extract(strZip, strOne, nIndex);
            Assert.Equal(new[] { Path.Combine(strOne, "a.txt") }, Directory.GetFiles(strOne, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void CompressionEngineExcludesAndRecognisesArchives()
        {
            string strFolder = NewFolder("zipexclude");
            string strSource = Path.Combine(strFolder, "source");
            Directory.CreateDirectory(strSource);
            File.WriteAllText(Path.Combine(strSource, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(strSource, "b.log"), "beta");
            string strZip = Path.Combine(strFolder, "data.zip");

            // In this overload "*.log" is an exclusion pattern, the comment is empty and no
            // callback is given, so only a.txt is stored.
            Assert.True(CompressionEngine.Compress(strZip, strSource, "*.log", "", null));
            Assert.Equal(new[] { "a.txt" }, CompressionEngine.List(strZip));

            // A missing file and a plain text file both report as unsupported.
            Assert.False(CompressionEngine.IsFormatSupported(Path.Combine(strFolder, "missing.zip")));
            Assert.False(CompressionEngine.IsFormatSupported(Path.Combine(strSource, "a.txt")));
        }
    }
}
