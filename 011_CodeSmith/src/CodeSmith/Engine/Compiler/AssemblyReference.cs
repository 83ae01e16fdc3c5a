/*
 * Describes one resolved assembly reference built from the item metadata that MSBuild's
 * ResolveAssemblyReference task produces. It can shadow-copy the assembly and its XML
 * documentation file into a working directory. ShadowPath tells callers which file to load or
 * compile against afterwards. Two references are treated as the same when their full paths match
 * ignoring case.
 */
using System.Diagnostics;
using System.IO;

using Microsoft.Build.Framework;

namespace CodeSmith.Engine.Compiler
{
	[DebuggerDisplay("Name: {FullName}, Path: {FullPath}")]
	public class AssemblyReference
	{
		private string _shadowPath;

		public AssemblyReference() {}

		/// <summary>
		/// Reads the resolved path from ItemSpec and the other details from metadata. CopyLocal
		/// stays false unless its metadata parses as a boolean.
		/// </summary>
		internal AssemblyReference(ITaskItem taskItem)
		{
			FullPath = taskItem.ItemSpec;
			Original = taskItem.GetMetadata("OriginalItemSpec");
			Name = taskItem.GetMetadata("FileName");
			FullName = taskItem.GetMetadata("FusionName");
			ResolvedFrom = taskItem.GetMetadata("ResolvedFrom");

			string copyLocal = taskItem.GetMetadata("CopyLocal");
			if (bool.TryParse(copyLocal, out var local))
				CopyLocal = local;
		}

		public string Original { get; set; }
		public string Name { get; set; }
		public string FullName { get; set; }
		public string FullPath { get; set; }
		public bool CopyLocal { get; set; }
		/// <summary>
		/// True when the task resolved the assembly through the "{gac}" search path, compared
		/// ignoring case.
		/// </summary>
		public bool GlobalAssemblyCache => string.Equals(AssemblyResolver.GacToken, ResolvedFrom, System.StringComparison.OrdinalIgnoreCase);
		internal string ResolvedFrom { get; set; }
		internal string ShadowPath
		{
			// Falls back to FullPath until ShadowCopy or a setter stores a non-empty value.
			get => !string.IsNullOrEmpty(_shadowPath) ? _shadowPath : FullPath;
			set => _shadowPath = value;
		}

		/// <summary>
		/// References that are not copy-local are used in place. Copy-local files are copied by
		/// file name into the directory. An existing file of that name is kept, not overwritten. A
		/// sibling .xml documentation file is copied the same way when it exists.
		/// </summary>
		internal void ShadowCopy(string directory)
		{
			if (!CopyLocal)
			{
				ShadowPath = FullPath;
				return;
			}

			string name = Path.GetFileName(FullPath);
			
			ShadowPath = Path.Combine(directory, name);

			if (!File.Exists(ShadowPath))
				File.Copy(FullPath, ShadowPath);

			var xmlDocPath = Path.ChangeExtension(FullPath, ".xml");
			if (!string.IsNullOrWhiteSpace(xmlDocPath) && File.Exists(xmlDocPath))
			{
				name = Path.GetFileName(xmlDocPath);

				var xmlDoc = Path.Combine(directory, name);

				if (!File.Exists(xmlDoc))
					File.Copy(xmlDocPath, xmlDoc);
			}
		}

		public override bool Equals(object obj)
		{
			return obj != null && GetHashCode() == obj.GetHashCode();
		}

		public override int GetHashCode()
		{
			return FullPath.ToLowerInvariant().GetHashCode();
		}
	}
}
