/*
 * Deletes a list of files and then every folder left empty under a root directory, reporting
 * progress as it goes. One Delete overload runs the work on a new thread while a modal Progress
 * dialog blocks the caller; the other runs it on the calling thread with a progress object the
 * caller supplies. In both, an error outside the per-file deletes is stored in resultException and
 * rethrown on the caller's thread.
 */
using System;
using System.Collections.Generic;
using TaldaRio._7ZipClient;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace TaldaRio.DirectoryCopy
	{
	public class DeleteFileList
		{
		private IProgress m_progress ;

		string	m_strRootDir ;
		List<string>		m_listFiles ;

		private DeleteFileList(string strRootDir, List<string> listFiles, IProgress progress)
			{
			m_strRootDir =	strRootDir ;
			m_listFiles =		listFiles ;
			m_progress =		progress ;
			} // DeleteFileList ctor

		private void DeleteFolder(DirectoryInfo folder)
			{
			// Children are handled first so a folder is empty by the time its own delete is tried.
			foreach (DirectoryInfo childFolder in folder.GetDirectories())
				DeleteFolder(childFolder) ;

			try
				{
				// A non-recursive delete fails on any folder that still holds files, and that
				// failure is ignored, so such folders stay.
				folder.Delete(false) ;
				}
			catch (Exception)
				{
				}
			} // DeleteFolder

		private Exception resultException ;	// private store
		private void DoWork()
			{
			try
				{
				if (m_progress != null)
					m_progress.SetText("Deleting Files", true);

				for (int nIdx = 0; nIdx < m_listFiles.Count; nIdx++)
					{
					string strFileName = m_listFiles[nIdx];

					try
						{
						// Clearing attributes first lets read-only files be deleted too; a failed
						// delete is skipped and does not stop the loop.
						File.SetAttributes(strFileName, FileAttributes.Normal);
						File.Delete(strFileName);
						}
					catch (Exception) {}

					if (m_progress != null)
						{
						// The fraction uses the index before the file is counted, so with 4 files,
						// the third gives 2/4 = 0.5. An empty list skips the loop, so nothing is
						// divided by zero.
						double dblProgress = nIdx;
						dblProgress /= m_listFiles.Count;
						// A true result stops deleting files, but the folder pass below still
						// runs.
						if (m_progress.SetProgress(dblProgress))
							break;
						}
					}

				if (m_progress != null)
					m_progress.SetText("Deleting Folders", true);

				DeleteFolder(new DirectoryInfo(m_strRootDir));
				}
			catch (Exception ex)
				{
				resultException = ex;
				}
			// Closing the Progress dialog ends the modal ShowDialog call in Delete.
			if (m_progress is Progress)
				((Progress)m_progress).SafeClose();
			}

		public static void Delete(string strRootDir, List<string> listCopiedFiles, IWin32Window owner)
			{
			Progress progress = new Progress();
			DeleteFileList work = new DeleteFileList(strRootDir, listCopiedFiles, progress);

			Thread thread = new Thread(work.DoWork);
			thread.Start();
			// when done, it will call Close on itself, which will cause this to exit
			progress.ShowDialog(owner);
			progress.Dispose();

			if (work.resultException != null) throw work.resultException;
			} // Delete

		public static void Delete(string strRootDir, List<string> listCopiedFiles, IProgress progress)
			{
			DeleteFileList work = new DeleteFileList(strRootDir, listCopiedFiles, progress);

			work.DoWork();
			if (work.resultException != null) throw work.resultException;
			}
		}
	}
