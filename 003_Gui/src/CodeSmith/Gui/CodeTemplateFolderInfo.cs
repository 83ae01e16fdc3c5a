/*
 * Holds the settings for one template folder: its path, display name, whether subfolders are
 * included, whether it is expanded, which subfolders are expanded, and a list of excluded name
 * endings. The XML attributes map these members onto serialized elements, so the object can be
 * saved and restored. Exclusion checks combine this folder's list with the global list from
 * Configuration. The expanded-subfolder helpers keep that collection free of entries that differ
 * only in case.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml;
using System.Security;

using Microsoft.Win32;

namespace CodeSmith.Gui
{
	public class CodeTemplateFolderInfo
	{
		/// <summary>
		/// XmlSerializer needs this constructor: it creates the object empty and then assigns the
		/// attributed properties.
		/// </summary>
		public CodeTemplateFolderInfo()
		{
		}

		/// <summary>
		/// The display name is the last segment of the path; for example, "C:\Templates\Sql" gives
		/// "Sql".
		/// </summary>
		public CodeTemplateFolderInfo(string directoryName, bool includeSubFolders)
		{
			_directoryName 	= directoryName;
			DirectoryInfo di   	= new DirectoryInfo(directoryName);
			_name 			= di.Name;
			_includeSubFolders 	= includeSubFolders;
		}

		public CodeTemplateFolderInfo(string directoryName, string name, bool includeSubFolders)
		{
			_directoryName 	= directoryName;
			_name 			= name;
			_includeSubFolders 	= includeSubFolders;
		}

		private string 				_directoryName = string.Empty;
		private string 				_name = string.Empty;
		/// <summary>
		/// Defaults to true, so a deserialized entry without the attribute includes subfolders.
		/// </summary>
		private bool 				_includeSubFolders = true;
		private bool 				_expanded = false;
		private StringCollection 	_expandedSubFolders = new StringCollection();
		private StringCollection	_exclusionList = new StringCollection();


		[XmlAttribute("expanded"), Browsable(false)]
		public bool Expanded
		{
			get{return _expanded;}
			set{_expanded = value;}
		}

		[XmlAttribute("path"), ReadOnly(true)]
		public string DirectoryName
		{
			get{return _directoryName;}
			set{_directoryName = value;}
		}

		[XmlAttribute("name"), ReadOnly(true)]
		public string Name
		{
			get{return _name;}
			set{_name = value;}
		}

		[XmlAttribute("includeSubFolders"), ReadOnly(true)]
		public bool IncludeSubFolders
		{
			get{return _includeSubFolders;}
			set{_includeSubFolders = value;}
		}

		[XmlArray("exclusionList"), XmlArrayItem("exclude",typeof(string)), Browsable(false)]
		public StringCollection ExclusionList
		{
			get{return _exclusionList;}
			set{_exclusionList = value;}
		}

		/// <summary>
		/// Returns true when the lowercased item ends with any entry of the global list or of this
		/// folder's list. Entries are compared exactly as stored, so "Foo.CST" matches the entry
		/// ".cst" but not ".CST".
		/// </summary>
		public bool IsItemExcluded(string item)
		{
			// Global exclusions are checked first, and any match there skips the folder's own
			// list.
			StringCollection globalExclusions = Configuration.GetConfiguration().GlobalExclusionList;
			
			for(int i = 0; i < globalExclusions.Count; i++)
			{
				if( item.ToLower().EndsWith(globalExclusions[i]) )
					return true;
			}

			for(int i = 0; i < this.ExclusionList.Count; i++)
			{
				if( item.ToLower().EndsWith(this.ExclusionList[i]) )
					return true;
			}
			
			return false;
		}
		
		[XmlArray("expandedSubFolders"), XmlArrayItem("folder", typeof(string)), Browsable(false)]
		public StringCollection ExpandedSubFolders
		{
			get{return _expandedSubFolders;}
			set{_expandedSubFolders = value;}
		}

		public bool IsSubFolderExpanded(string directoryName)
		{
			int index = FindSubFolder(directoryName);
			
			return index >= 0;
		}
		
		/// <summary>
		/// Adds the folder only when no case-insensitive match exists already, so "Sub" and "sub"
		/// are never both stored.
		/// </summary>
		public void AddExpandedSubFolder(string directoryName)
		{
			int index = FindSubFolder(directoryName);
		
			if (index == -1)
				this.ExpandedSubFolders.Add(directoryName);
		}
		
		/// <summary>
		/// Removes the entry found with a case-insensitive match; a missing folder is ignored.
		/// </summary>
		public void RemoveExpandedSubFolder(string directoryName)
		{
			int index = FindSubFolder(directoryName);
		
			if (index >= 0)
				this.ExpandedSubFolders.RemoveAt(index);
		}

		/// <summary>
		/// Linear search that ignores case and returns the index of the first match, or -1 when the
		/// folder is absent.
		/// </summary>
		private int FindSubFolder(string directoryName)
		{
			for(int i = 0; i < this.ExpandedSubFolders.Count; i++)
			{
				if( String.Compare(this.ExpandedSubFolders[i],directoryName,true) == 0)
					return i;
			}
			
			return -1;
		}
	}
}
