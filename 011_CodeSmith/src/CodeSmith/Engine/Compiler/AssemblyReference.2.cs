/*
 * Represents one resolved assembly: its identity and location from a build task item's metadata,
 * whether it was resolved from the global assembly cache, and the path a compile should use.
 * ShadowCopy chooses that path. CopyLocal references are copied, together with a sibling XML doc
 * file if one exists, into a given directory, and the others keep FullPath. Hashing uses the
 * lower-cased FullPath, and Equals compares those hash codes.
 */
using System;
using System.CodeDom.Compiler;
using Microsoft.Build.Framework;

namespace CodeSmith.Engine.Compiler
{
	[System.Diagnostics.DebuggerDisplay("Name: {FullName}, Path: {FullPath}")]
	public class AssemblyReference
	{
		#region Constructors

		public AssemblyReference()
		{
		}

		/// <summary>
		/// CopyLocal stays false when the metadata is missing or does not parse, so "True" gives
		/// true and "" gives false.
		/// </summary>
		internal AssemblyReference(ITaskItem taskItem)
		{
			FullPath = taskItem.ItemSpec;

			Original = taskItem.GetMetadata("OriginalItemSpec");
			Name = taskItem.GetMetadata("FileName");
			FullName = taskItem.GetMetadata("FusionName");
			ResolvedFrom = taskItem.GetMetadata("ResolvedFrom");

			string copyLocal = taskItem.GetMetadata("CopyLocal");
			bool copyLocalBool;
			if (bool.TryParse(copyLocal, out copyLocalBool))
				CopyLocal = copyLocalBool;
		}

		#endregion

		#region Public Properties

		public string Original { get; set; }

		public string Name { get; set; }

		public string FullName { get; set; }

		public string FullPath { get; set; }

		public bool CopyLocal { get; set; }

		public bool GlobalAssemblyCache
		{
			// documentation: http://msdn.microsoft.com/en-us/library/microsoft.build.framework.itaskitem.getmetadata.aspx
			get { return string.Equals("{gac}", ResolvedFrom, StringComparison.OrdinalIgnoreCase); }
		}

		internal string ResolvedFrom { get; set; }

		#endregion

		#region Internal Methods

		private string _shadowPath;

		/// <summary>
		/// Falls back to FullPath until a non-empty value is set, so it can be read before
		/// ShadowCopy runs.
		/// </summary>
		internal string ShadowPath
		{
			get
			{
				if (!string.IsNullOrEmpty(_shadowPath))
					return _shadowPath;

				return FullPath;
			}
			set
			{
				_shadowPath = value;
			}
		}

		/// <summary>
		/// Existing files in localDirectory are never overwritten, so an earlier copy with the same
		/// file name is kept. FullPath must be set.
		/// </summary>
		internal void ShadowCopy(string localDirectory)
		{
			//Only ShadowCopy when CopyLocal == true
			if (!CopyLocal)
			{
				ShadowPath = FullPath;
				return;
			}

			//Shadow FullPath
			string fileName = System.IO.Path.GetFileName(FullPath);

			ShadowPath = System.IO.Path.Combine(localDirectory, fileName);

			if (!System.IO.File.Exists(ShadowPath))
			{
				System.IO.File.Copy(FullPath, ShadowPath);
			}

			// For example, C:\lib\Foo.dll maps to C:\lib\Foo.xml, which is copied only if it
			// exists beside the assembly.
			string xmlFile = System.IO.Path.ChangeExtension(FullPath, ".xml");
			if (string.IsNullOrWhiteSpace(xmlFile) || !System.IO.File.Exists(xmlFile))
				return;

			//Shadow XmlDoc
			fileName = System.IO.Path.GetFileName(xmlFile);
			string xmlFilePath = System.IO.Path.Combine(localDirectory, fileName);

			if (!System.IO.File.Exists(xmlFilePath))
				System.IO.File.Copy(xmlFile, xmlFilePath);
		}

		#endregion

		#region Overrides

		public override bool Equals(object obj)
		{
			return obj != null && GetHashCode() == obj.GetHashCode();
		}

		public override int GetHashCode()
		{
			return FullPath.ToLowerInvariant().GetHashCode();
		}

		#endregion
	}
}
