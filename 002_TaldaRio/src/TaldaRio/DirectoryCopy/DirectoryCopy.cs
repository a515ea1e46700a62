using System;
using System.Collections.Generic;
using TaldaRio._7ZipClient;
using System.IO;

namespace TaldaRio.DirectoryCopy
	{
	public class DirectoryCopy
		{
		/// <summary>
		/// Copies the folder tree strSrcDir into strDestDir (existing files are overwritten) and
		/// adds each destination file to listCopiedFiles. progress may be null; a true answer
		/// from it stops the copy.
		/// </summary>
		public static void Copy(string strSrcDir, string strDestDir, List<string> listCopiedFiles, IProgress progress)
			{
			string[] arrFiles = Directory.GetFiles(strSrcDir, "*", SearchOption.AllDirectories);
			string strSrcRoot = Path.GetFullPath(strSrcDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

			// Folders first, so empty ones are copied too.
			Directory.CreateDirectory(strDestDir);
			foreach (string strFolder in Directory.GetDirectories(strSrcDir, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(Path.Combine(strDestDir, Path.GetFullPath(strFolder).Substring(strSrcRoot.Length)));

			for (int nIdx = 0; nIdx < arrFiles.Length; nIdx++)
				{
				string strRelative = Path.GetFullPath(arrFiles[nIdx]).Substring(strSrcRoot.Length);
				string strDestFile = Path.Combine(strDestDir, strRelative);

				if (progress != null)
					{
					double dblProgress = nIdx;
					dblProgress /= arrFiles.Length;
					if (progress.SetText("Copying: " + strRelative) || progress.SetProgress(dblProgress) || progress.RequestCancel())
						return;
					}

				File.Copy(arrFiles[nIdx], strDestFile, true);
				listCopiedFiles.Add(strDestFile);
				}

			if (progress != null)
				progress.SetProgress(1.0);
			} // Copy
		}
	}
