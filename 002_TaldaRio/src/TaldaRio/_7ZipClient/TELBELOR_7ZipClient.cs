/*
 * Wraps a native 7z extraction library and reports its progress. _7ZipClientAPI declares the
 * P/Invoke entry points and the callback delegates that the native side calls while it works.
 * Un7Zip holds one extraction's state: its callbacks append each extracted path to the caller's
 * list and forward the percent and the file name to an IProgress. DoUnzip stores any native
 * failure text. One DoUn7Zip overload runs extraction on a worker thread behind a modal Progress
 * dialog, and the other runs it on the calling thread; both then throw the stored text as an
 * Exception.
 */
namespace TaldaRio._7ZipClient
{
	using System;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	public class _7ZipClientAPI
	{
		/// <summary>
		/// The native code calls this with a percent value; the managed handlers here always return
		/// 0.
		/// </summary>
		public delegate int CallbackProgress(IntPtr userData, double dPercentProgress);
		public delegate int CallbackCurrentFile(IntPtr userData, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pFile);

		/// <summary>
		/// Strings are marshaled as UTF-16 with stdcall; pError is a caller-allocated buffer whose
		/// text DoUnzip reads as the error on failure.
		/// </summary>
		[DllImport("TELBELOR_7ZipClient.Dll"
			, SetLastError = false
			, EntryPoint = "Extract7zFile"
			, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall
			, CharSet = CharSet.Unicode
			, ExactSpelling = true
			, PreserveSig = true
			, ThrowOnUnmappableChar = false
		)]
		public static extern int Extract7zFile(
			string strDestFolder,
			string str7zFile,
			CallbackProgress pCallbackProgress,
			CallbackCurrentFile pCallbackCurrentFile,
			IntPtr bitbucket2,
			StringBuilder pError
		);

		[DllImport("TELBELOR_7ZipClient.Dll"
			, SetLastError = false
			, EntryPoint = "Enumerate7zFile"
			, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall
			, CharSet = CharSet.Unicode
			, ExactSpelling = true
			, PreserveSig = true
			, ThrowOnUnmappableChar = false
		)]
		public static extern int Enumerate7zFile(
			string str7zFile,
			CallbackCurrentFile pCallbackCurrentFile,
			IntPtr bitbucket2,
			StringBuilder pError
		);
	}

	/// <summary>
	/// Does nothing and returns false, so extraction can run with no progress display.
	/// </summary>
	internal class NullProgress : IProgress
	{
		public bool SetText(string strText, bool bForce) { return false; }
		public bool SetText(string strText) { return false; }
		public bool SetProgress(double dProgress) { return false; }
		public bool RequestCancel() { return false; }
	}

	public class Un7Zip
	{
		private string m_strDestFolder;
		private string m_str7ZipFile;
		private string m_strResultError = "";
		private IProgress m_progress;
		/// <summary>
		/// This list belongs to the caller and is appended to on every reported file, so it must
		/// not be null.
		/// </summary>
		private List<string> m_listCopiedFiles;

		private Un7Zip(string strDestFolder, string str7ZipFile, List<string> listCopiedFiles, IProgress progress) {
			this.m_strDestFolder = strDestFolder;
			this.m_str7ZipFile = str7ZipFile;
			this.m_listCopiedFiles = listCopiedFiles;
			this.m_progress = progress;
		}

		public int CallbackProgress(IntPtr userData, double dPercentProgress) {
			if(this.m_progress != null) {
				this.m_progress.SetProgress(dPercentProgress);
			}
			return 0;
		}

		public int CallbackCurrentFile(IntPtr userData, string pFile) {
			// Stores full paths: destination out and file a.txt give out\a.txt.
			this.m_listCopiedFiles.Add(System.IO.Path.Combine(m_strDestFolder, pFile));
			if(this.m_progress != null) {
				this.m_progress.SetText("Unzipping: " + pFile);
			}
			return 0;
		}

		private void DoUnzip() {
			StringBuilder error = new StringBuilder(256);
			// Blocks until the native extraction ends; both callbacks fire during this call.
			int nExtractResult = _7ZipClientAPI.Extract7zFile(m_strDestFolder, m_str7ZipFile, new _7ZipClientAPI.CallbackProgress(this.CallbackProgress), new _7ZipClientAPI.CallbackCurrentFile(this.CallbackCurrentFile), IntPtr.Zero, error);
			// A result of 0 counts as failure and the buffer text becomes the error; if that text
			// is empty, nothing is thrown later.
			if (nExtractResult == 0) {
				this.m_strResultError = error.ToString();
			}
			// Closing the dialog is what lets ShowDialog return in the dialog overload; other
			// IProgress objects are left open.
			if(this.m_progress is Progress) {
				((Progress)this.m_progress).SafeClose();
			}
		}

		static public void DoUn7Zip(string strDestFolder, string str7ZipFile, List<string> listCopiedFiles, IWin32Window owner) {
			Progress theProgress = new Progress();
			Un7Zip instance = new Un7Zip(strDestFolder, str7ZipFile, listCopiedFiles, theProgress);
			// Extraction runs off the UI thread, so the modal dialog can keep handling messages
			// and show progress.
			System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(instance.DoUnzip));
			t.Start();
			theProgress.ShowDialog(owner);
			theProgress.Dispose();
			// Rethrows the error stored by the worker on the caller's thread once the dialog has
			// closed.
			if(!string.IsNullOrEmpty(instance.m_strResultError)) {
				throw new Exception(instance.m_strResultError);
			}
		}

		static public void DoUn7Zip(string strDestFolder, string str7ZipFile, List<string> listCopiedFiles, IProgress progress) {
			// A null progress is replaced by NullProgress; this overload extracts synchronously on
			// the calling thread.
			if(progress == null) {
				progress = new NullProgress();
			}
			Un7Zip instance = new Un7Zip(strDestFolder, str7ZipFile, listCopiedFiles, progress);
			instance.DoUnzip();
			if(!string.IsNullOrEmpty(instance.m_strResultError)) {
				throw new Exception(instance.m_strResultError);
			}
		}
	}
}
