/*
 * Lists an HDFS directory through a native browser library and exposes its subdirectories and
 * files as objects, in the style of DirectoryInfo. A HdfsDirectoryInfo is built from a connection
 * string and a path. Its first call to GetDirectories or GetFiles fetches the listing once and
 * caches it as lightweight HdfsNodeBase entries. Later calls turn the cached entries into new
 * HdfsDirectoryInfo or HdfsFileInfo objects, and child directories inherit the parent's connection
 * string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TaldaRio.Hdfs
{
	public class HdfsNodeBase
	{
		/// <summary>
		/// True when the name and directory flag were given explicitly; the root-path constructor
		/// leaves it false.
		/// </summary>
		public bool statusKnown;
		public string pathSuffix;
		public bool dirFlag;
	
		/// <summary>
		/// Used for a directory known only by its supplied path, so pathSuffix stays null, dirFlag
		/// stays false, and the argument is not read.
		/// </summary>
		public HdfsNodeBase(bool verifiedByFileStatus)
		{
			this.statusKnown = false;
		}
		
		public HdfsNodeBase(string aName, bool aDir)
		{
			statusKnown = true;
			this.pathSuffix = aName;
			this.dirFlag = aDir;
		}
		
		/// <summary>
		/// Joins without doubling the root slash: ("/", "data") gives "/data", while ("/data", "x")
		/// gives "/data/x".
		/// </summary>
		protected static string buildFullName(string fullPath, string name)
		{
			if (fullPath == "/") {
				return fullPath + name;
			}
			return fullPath + "/" + name;
		}
	}
	
	public class HdfsFileInfo : HdfsNodeBase
	{
		public string Name;
		public string FullName;
		
		public HdfsFileInfo(HdfsDirectoryInfo parent, string nameOnly) : base(nameOnly, false)
		{
			this.Name = nameOnly;
			this.FullName = buildFullName(parent.FullName, Name);
		}
	}
	
	public class HdfsDirectoryInfo : HdfsNodeBase
	{
		#region Cpp_Dlls
		
		[DllImport("TelbelorLibW_VC11.Dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr DWC_OpenHdfsBrowser(string connString);
		
		[DllImport("TelbelorLibW_VC11.Dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr DWC_HdfsBrowserDirectoryList(IntPtr pBuffer, string path);

		[DllImport("TelbelorLibW_VC11.Dll")]
		public static extern void DWC_HdfsBrowserClose(IntPtr hHdfsBrowse);
		
		#endregion Cpp_Dlls
		
		/// <summary>
		/// Resets the cache so the first listing request goes to the server.
		/// </summary>
		private void Init()
		{
			this.isPopulated = false;
			children = new List<HdfsNodeBase>();
		}
		
		public HdfsDirectoryInfo(string aConnString, string suppliedPath) : base(false)
		{
			this.Init();
			
			this.connString = aConnString;
			this.FullName = suppliedPath;
		}
		
		//Uses known Path : Is a directory
		private HdfsDirectoryInfo(HdfsDirectoryInfo parent, string nameOnly) : base(nameOnly, true)
		{
			this.Init();
			
			this.connString = parent.connString;
			this.Name = nameOnly;
			this.FullName = HdfsNodeBase.buildFullName(parent.FullName, Name);
		}
		
		/// <summary>
		/// Opens a browser handle, asks for the listing of FullName, and closes the handle on both
		/// the success and the failure path.
		/// </summary>
		private void populateChildren()
		{
			IntPtr hWebHdfs = DWC_OpenHdfsBrowser(connString);
			
			IntPtr pDirectoryList = DWC_HdfsBrowserDirectoryList(hWebHdfs, FullName);
			// A zero pointer is the only failure signal checked; the handle is closed before
			// throwing so it is not leaked.
			if (pDirectoryList == IntPtr.Zero) {
				DWC_HdfsBrowserClose(hWebHdfs);
				throw new Exception("Could not connect to WebHDFS Server");
			}
			string strChildren = Marshal.PtrToStringUni(pDirectoryList);

			// An empty string means an empty directory, yet isPopulated is still set, so the
			// server is not asked again.
			if (strChildren.Length > 0) {
				// Entries are colon-separated, and a trailing "/" marks a directory: "logs/:a.txt"
				// gives directory "logs" and file "a.txt".
				string[] strChildrenArr = strChildren.Split(':');
				foreach (string childString in strChildrenArr) {
					if (childString.EndsWith("/")) {
						children.Add(new HdfsNodeBase(childString.Remove(childString.Length-1, 1), true));
					} else {
						children.Add(new HdfsNodeBase(childString, false));
					}
				}
			}
			isPopulated = true;
			
			DWC_HdfsBrowserClose(hWebHdfs);
		} 
		
		/// <summary>
		/// Creates new child objects on every call; each child starts unpopulated and lists itself
		/// on its own first request.
		/// </summary>
		public HdfsDirectoryInfo[] GetDirectories()
		{
			if (!isPopulated) {
				populateChildren();
			}
			
			List<HdfsDirectoryInfo> directoryInfo = new List<HdfsDirectoryInfo>();
			foreach (HdfsNodeBase childNode in children) {
				if (childNode.dirFlag) {
					directoryInfo.Add(new HdfsDirectoryInfo(this, childNode.pathSuffix));
				}
			}
			return directoryInfo.ToArray();
		}
		
		public HdfsFileInfo[] GetFiles()
		{
			if (!isPopulated) {
				populateChildren();
			}
			
			List<HdfsFileInfo> fileInfo = new List<HdfsFileInfo>();
			foreach (HdfsNodeBase childNode in children) {
				if (!childNode.dirFlag) {
					fileInfo.Add(new HdfsFileInfo(this, childNode.pathSuffix));
				}
			}
			return fileInfo.ToArray();
		}
		
		/// <summary>
		/// Regex.IsMatch is unanchored, so a pattern "csv" also accepts "data.csv.bak"; directories
		/// are never tested.
		/// </summary>
		public HdfsFileInfo[] GetFiles(System.Text.RegularExpressions.Regex pattern)
		{
			if (!isPopulated) {
				populateChildren();
			}
			
			List<HdfsFileInfo> fileInfo = new List<HdfsFileInfo>();
			foreach (HdfsNodeBase childNode in children) {
				if (childNode.dirFlag == false && pattern.IsMatch(childNode.pathSuffix)) {
					fileInfo.Add(new HdfsFileInfo(this, childNode.pathSuffix));
				}
			}
			return fileInfo.ToArray();
		}
		
		public string Name;
		public string FullName;
		
		/// <summary>
		/// Passed unchanged to every child directory so the whole subtree uses one server.
		/// </summary>
		private string connString;
		
		private bool isPopulated;
		private List<HdfsNodeBase> children; 
	}
}
