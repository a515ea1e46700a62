/*
 * Feeds an HDFS directory tree to a generic tree control, one level at a time. GetChildren opens a
 * fresh HdfsDirectoryInfo for the requested path and lazily yields its subdirectories, sorted by
 * name, then its matching files, sorted by name. Directories are expandable but not selectable,
 * and files are selectable leaves. Selected node ids are full HDFS paths, and they are packed into
 * and out of one CRLF-separated string.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions; 
using TaldaRio.TreeEnumerator; 

namespace TaldaRio.Hdfs
{
	/// <summary>
	/// Tree Enumerator for HDFS.
	/// </summary>
	public class TreeEnumeratorHDFS : TaldaRio.TreeEnumerator.ITreeEnumerator
	{
		public TreeEnumeratorHDFS(string strDirectory, string connString, string pathSuffixRegex = ".*")
		{
			m_strRootDirectory = strDirectory;
			m_connString = connString;
			
			// Only the exact text ".*" skips the regex; an equivalent pattern such as "^.*$" still
			// filters through IsMatch.
			m_matchAll = (pathSuffixRegex == ".*");
			m_pathSuffixRegex = new Regex(pathSuffixRegex, RegexOptions.IgnoreCase);
		}

		public IEnumerable<ITreeEnumerator_Node> GetRootNodes()
		{
		    return GetChildren(m_strRootDirectory);
		}

		/// <summary>
		/// A deferred iterator, so nothing contacts the server until the caller starts enumerating,
		/// and each enumeration lists the path again.
		/// </summary>
		public IEnumerable<ITreeEnumerator_Node> GetChildren(string TreeNodeId)
		{
			bool errFound = false;
			List<ITreeEnumerator_Node> allChildren = new List<ITreeEnumerator_Node>();
			HdfsDirectoryInfo sDirectory = new HdfsDirectoryInfo(m_connString, TreeNodeId);
			
			try {
				foreach (HdfsDirectoryInfo directory in sDirectory.GetDirectories()) {
					ITreeEnumerator_Node node = new ITreeEnumerator_Node();

		            node.Description  = directory.Name;
					node.TreeNodeId   = directory.FullName;
					node.IsSelectable = false;
					node.HasChildren  = true;

					allChildren.Add(node);
				}
			} catch(Exception e) {
				ITreeEnumerator_Node node = new ITreeEnumerator_Node();
				
				node.Description = e.Message;
				// Gives the error entry an id distinct from any real child so the control can show
				// the message as a leaf.
				node.TreeNodeId = TreeNodeId+"\\Error";
				node.IsSelectable = false;
				node.HasChildren = false;
				allChildren.Add(node);
				errFound = true;
			}
			
			// string.Compare is culture-sensitive, so the order follows the current culture rather
			// than ordinal byte order.
			allChildren.Sort(delegate(ITreeEnumerator_Node a, ITreeEnumerator_Node b) {return string.Compare(a.Description, b.Description);});
	        foreach(ITreeEnumerator_Node aNode in allChildren)
	        {
	            yield return aNode;
			}
			allChildren.Clear();
			// After a directory-listing failure no file listing is attempted, so only the error
			// node appears.
			if (errFound) {
				yield break;
			}
				
			// When GetDirectories succeeded, the listing is already cached in sDirectory, so
			// GetFiles reads that cache rather than calling the server. Any exception here simply
			// yields no file nodes.
			try {
				if (m_matchAll) {
					foreach (HdfsFileInfo file in sDirectory.GetFiles()) {
						ITreeEnumerator_Node node = new ITreeEnumerator_Node();

						node.Description = file.Name;
						node.TreeNodeId = file.FullName;
						node.IsSelectable = true;
						node.HasChildren = false;

						allChildren.Add(node);
					}
				} else {
					foreach (HdfsFileInfo file in sDirectory.GetFiles(m_pathSuffixRegex)) {
						ITreeEnumerator_Node node = new ITreeEnumerator_Node();  
						
						node.Description = file.Name;
						node.TreeNodeId = file.FullName;
						node.IsSelectable = true;
						node.HasChildren = false;

						allChildren.Add(node);
					}	
				}
			} catch {
			}
			
			allChildren.Sort(delegate(ITreeEnumerator_Node a, ITreeEnumerator_Node b) {return string.Compare(a.Description, b.Description);});
	        foreach(ITreeEnumerator_Node aNode in allChildren)
	        {
	            yield return aNode;
			}
			
			allChildren.Clear();
			
		}

		/// <summary>
		/// Joins ids with CRLF; TranslateSelectedValueToTreeNode splits the same string back into
		/// lines.
		/// </summary>
		public string TranslateTreeNodeToSelectedValue(IEnumerable<string> aTreeNodeIds)
		{
			StringBuilder sb = new StringBuilder();
			foreach(string curValueStr in aTreeNodeIds)
			{
				if(sb.Length > 0)
					sb.Append("\r\n");
				sb.Append(curValueStr);
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// StringReader.ReadLine accepts CRLF, LF or CR, and an empty string yields no ids.
		/// </summary>
		public IEnumerable<string> TranslateSelectedValueToTreeNode(string Values)
		{
		     using (StringReader sr = new StringReader(Values))
		     {
		         string strLine;
		         while( (strLine = sr.ReadLine()) != null)
		         {
		             yield return strLine;
		            }
				}
				yield break;
		}
		
		/// <summary>
		/// Matches the "/" separator used by buildFullName to form TreeNodeId paths.
		/// </summary>
		public string GetTreeNodeIdDelimiter()
		{
			return "/";
		}
		
		private string m_strRootDirectory;
		private string m_connString;
		private Regex  m_pathSuffixRegex;
		private bool   m_matchAll;
		
	}
}
