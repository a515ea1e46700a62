/*
 * Wraps the Ionic.Zip library to test, list, extract and create zip archives through static
 * methods. Each method opens its own ZipFile in a using block and disposes it before returning, so
 * no archive stays open between calls. Progress is reported by passing a callback to the Extract
 * or Compress overloads that take one. That callback is stored in a static event field, and the
 * library's ExtractProgress, AddProgress and SaveProgress events are routed through the handlers
 * below, which turn selected event types into text messages for it. Because those fields are
 * static, a call that sets a callback replaces the one set by any earlier call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zip;
using System.IO;

namespace DotNetZipCompression
{
    public class CompressionEngine
    {
        /// <summary>
        /// Receives the text messages that ExtractAllProgressHandler builds during a full
        /// extraction.
        /// </summary>
        public delegate void CallbackExtractAllProgress_Delegate(string strMessage);

        public delegate void CallbackZipProgress_Delegate(string strMessage);

        public static bool IsFormatSupported(string filename)
        {
            // A missing file returns false at once, so the library check runs only on files that
            // exist.
            if (!File.Exists(filename)) return false;
            return ZipFile.IsZipFile(filename);
        }

        public static void Extract(string archiveFile, string destinationFolder)
        {
            using (ZipFile archive = ZipFile.Read(archiveFile))
            {
                archive.ExtractAll(destinationFolder);
            }
        }

        public static event CallbackExtractAllProgress_Delegate CallbackExtractAllProgress;

        public static void Extract(string archiveFile, string destinationFolder, CallbackExtractAllProgress_Delegate pCallBackExtractProgress)
        {
            // Plain assignment replaces any earlier subscriber, and a null argument clears it,
            // which silences the handler.
            CallbackExtractAllProgress = pCallBackExtractProgress;              
            
            using (ZipFile archive = ZipFile.Read(archiveFile))
            {
                archive.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(ExtractAllProgressHandler);
                // Unlike the two-argument overload, this one overwrites existing files in the
                // destination without asking.
                archive.ExtractAll(destinationFolder, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        // handler for the ExtractProgress event
        public static void ExtractAllProgressHandler(object sender, ExtractProgressEventArgs e)
        {
            string strProgress = null;
            // Only three event types give a message; any other type leaves strProgress null and
            // nothing is sent.
            switch (e.EventType)
            {
                case ZipProgressEventType.Extracting_BeforeExtractAll:
                    strProgress = "Extracting All files...";
                    break;

                case ZipProgressEventType.Extracting_BeforeExtractEntry:
                    strProgress = "Extracting file " + e.CurrentEntry.FileName;
                    break;

                case ZipProgressEventType.Extracting_AfterExtractAll:
                    strProgress = "Extracted all files from zip";
                    break;
            }

            if (strProgress != null && CallbackExtractAllProgress != null)
            {
                CallbackExtractAllProgress(strProgress);
            }
        }

        public static void Extract(string archiveFile, string destinationFolder, int fileIndex)
        {
            using (ZipFile archive = ZipFile.Read(archiveFile))
            {
                // An out-of-range index returns without extracting anything and without raising an
                // error.
                if(fileIndex<0 || fileIndex>= archive.Count) return;

                int i=0;
                // Entries are counted in enumeration order, so index 2 means the third entry that
                // archive.Entries yields.
                foreach (ZipEntry file in archive.Entries)
                {
                    if (i == fileIndex)
                    {
                        file.Extract(destinationFolder, ExtractExistingFileAction.OverwriteSilently);
                        break;
                    }
                    i++;
                }
            }            
        }
        
        public static byte[] Extract(string archiveFile, int fileIndex)
        {
            MemoryStream memStream = new MemoryStream();
            using (ZipFile archive = ZipFile.Read(archiveFile))
            {
                // An out-of-range index gives an empty array rather than an exception.
                if (fileIndex < 0 || fileIndex >= archive.Count) return new byte[0]; 
                
                int i = 0;
                foreach (ZipEntry file in archive.Entries)
                {
                    if (i == fileIndex)
                    {
                        file.Extract(memStream);
                        break;
                    }
                    i++;
                }
            }

            // The stream is read back only after the archive is disposed, which is fine because
            // the entry's bytes were already written into it.
            return memStream.ToArray();
        }

        /// <summary>
        /// Calls the ref overload with a local that is thrown away, so the archive comment is
        /// ignored.
        /// </summary>
        public static string[] List(string archiveFile)
        {
            string comment = null;
            return List(archiveFile, ref comment);
        }

        public static string[] List(string archiveFile, ref string comment)
        {
            List<string> list = new List<string>();
            using (ZipFile archive = ZipFile.Read(archiveFile))
            {
                comment = archive.Comment;
                foreach (ZipEntry entry in archive.Entries)
                {
                    // Forward slashes in entry names are turned into backslashes, so "dir/a.txt"
                    // is listed as "dir\a.txt".
                    list.Add(entry.FileName.Replace("/", "\\"));
                }
            }
            return list.ToArray();
        }        

        /// <summary>
        /// Compress a folder into an archive.
        /// </summary>
        /// <param name="archiveFile">Output Archive file mame</param>
        /// <param name="path">path where files should be located</param>      
        public static bool Compress(string archiveFile, string path)
        {
            // Passes an empty comment and no callback, so no progress messages are sent.
            return Compress(archiveFile, path, "", null);
        }

        public static event CallbackZipProgress_Delegate CallbackZipProgress;

        public static bool Compress(string archiveFile, string path, string comment, CallbackZipProgress_Delegate pCallBack)
        {
            // Every add and save message from this run goes to pCallBack, and a null argument
            // silences them.
            CallbackZipProgress = pCallBack;
            
            using (ZipFile zip = new ZipFile())
            {
                // Lets the library use Unicode for entry names only where it is needed.
                zip.UseUnicodeAsNecessary = true;

                zip.AddProgress += new EventHandler<AddProgressEventArgs>(AddProgressHandler);
                zip.AddDirectory(path);
                zip.Comment = comment;
                // register for the SaveProgress event:
                zip.SaveProgress += new EventHandler<SaveProgressEventArgs>(SaveProgressHandler);
                
                zip.Save(archiveFile);
            }

            // Success is judged by reading back the saved file, not by any result from Save.
            return ZipFile.IsZipFile(archiveFile);
        }

        public static bool Compress(string archiveFile, string path, string excludeCriteria, string comment, CallbackZipProgress_Delegate pCallBack)
        {
            CallbackZipProgress = pCallBack;

            using (ZipFile zip = new ZipFile())
            {
                zip.UseUnicodeAsNecessary = true;
                zip.AddProgress += new EventHandler<AddProgressEventArgs>(AddProgressHandler);
                zip.AddDirectory(path);
                // Entries that match excludeCriteria are dropped after the whole folder has been
                // added, so they are never written by Save.
                zip.RemoveSelectedEntries(excludeCriteria, "");
                zip.Comment = comment;
                // register for the SaveProgress event:
                zip.SaveProgress += new EventHandler<SaveProgressEventArgs>(SaveProgressHandler);                
                
                zip.Save(archiveFile);
            }

            return ZipFile.IsZipFile(archiveFile);
        }

        public static string GetArchiveComment(string archiveFile)
        {
            using (ZipFile archive = ZipFile.Read(archiveFile))
            {
                return archive.Comment;
            }
        }

        /// <summary>
        /// 
        /// AddProgress
        /// 
        /// </summary>
        private static void AddProgressHandler(object sender, AddProgressEventArgs e)
        {
            string strProgress = null;
            // Only started, after-entry and completed events are turned into messages, and other
            // add events are ignored.
            switch (e.EventType)
            {
                case ZipProgressEventType.Adding_Started:
                    strProgress = "Adding files to the zip list ...";
                    break;

                case ZipProgressEventType.Adding_AfterAddEntry:
                    strProgress = "Adding file " + e.CurrentEntry.FileName;
                    break;

                case ZipProgressEventType.Adding_Completed:
                    strProgress = "Added all files to zip list";
                    break;
            }

            if(strProgress != null && CallbackZipProgress != null)
            {
                CallbackZipProgress(strProgress);
            }
        }

        /// <summary>
        /// 
        /// SaveProgress
        /// 
        /// </summary>
        private static void SaveProgressHandler(object sender, SaveProgressEventArgs e)
        {
            string strProgress = null;
            // Saving_AfterWriteEntry fires once for each entry written, so a three-file archive
            // gives one start, three file messages and one completion.
            switch (e.EventType)
            {

                case ZipProgressEventType.Saving_Started:
                    strProgress = "Saving files to the zip...";
                    break;

                case ZipProgressEventType.Saving_AfterWriteEntry:
                    strProgress = "Saving file " + e.CurrentEntry.FileName;
                    break;

                case ZipProgressEventType.Saving_Completed:
                    strProgress = "Saved all files to zip";
                    break;
            }

            if (strProgress != null && CallbackZipProgress != null)
            {
                CallbackZipProgress(strProgress);
            }
        }       
    }
}
