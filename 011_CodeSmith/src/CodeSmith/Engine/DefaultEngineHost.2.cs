/*
 * Resolves template paths and serves template text to the engine, with in-memory content taking
 * precedence over the file system. GetFullPath turns a base path and a relative path into an
 * absolute file path. RegisterInMemoryContent and GetFileContent both key on that result, so
 * content is registered and looked up under the same resolved name. The constructor fills a
 * process-wide set of default assembly references once and shares it with every host. After
 * parsing, PostProcessParseResult collapses whitespace in the root template and in its registered
 * sub-templates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using CodeSmith.Engine.Compiler;
using CodeSmith.Engine.Parser.Visitors;

namespace CodeSmith.Engine
{
	public class DefaultEngineHost : EngineHostBase
	{
		#region Static members

		/// <summary>
		/// Shared by every instance. The constructor fills it only while it is empty, so if
		/// resolution yields nothing, the next host tries again.
		/// </summary>
		private static readonly ISet<AssemblyReference> _defaultReferences = new HashSet<AssemblyReference>();

		#endregion

		#region Private members

		/// <summary>
		/// Keyed by the full path that GetFullPath returns; with the default comparer, keys are
		/// case-sensitive.
		/// </summary>
		private readonly Dictionary<string, string> _inMemoryContent = new Dictionary<string, string>();

		#endregion
		#region Constructors

		public DefaultEngineHost(string basePath)
		{
			BasePath = basePath;
			DefaultNamespace = "_CodeSmith";

			if (_defaultReferences.Count == 0)
			{
				var references = new[] { "System", "System.Core", "System.Xml", "System.Data", "System.Drawing", "System.Design", "Microsoft.VisualBasic", "System.Windows.Forms", "CodeSmith.Engine", "CodeSmith.Core" };
				var assemblies = AssemblyResolver.Current.ResolveAssemblyPath(references);

				foreach (var a in assemblies)
					_defaultReferences.Add(a);
			}

			// Assigns the shared set itself, so a reference added through one host's
			// DefaultReferences is seen by all hosts.
			DefaultReferences = _defaultReferences;

			DefaultImports.Add("System");
			DefaultImports.Add("System.Data");
			DefaultImports.Add("System.Diagnostics");
			DefaultImports.Add("System.ComponentModel");
			DefaultImports.Add("Microsoft.VisualBasic");
			DefaultImports.Add("CodeSmith.Engine");
		}

		#endregion

		public override void PostProcessParseResult(TemplateParseResult templateResult)
		{
			if (templateResult.CompilationUnit != null && templateResult.CompilationUnit.Template != null)
			{
				CollapseWhitespaceVisitor.Accept(templateResult.CompilationUnit);
			}

			// Only direct SubTemplates entries are visited; their values may be null because
			// RegisterDirectiveProcessor adds each path with a null placeholder.
			foreach (TemplateParseResult subTemplateResult in templateResult.SubTemplates.Values)
			{
				if (subTemplateResult != null && subTemplateResult.CompilationUnit != null && subTemplateResult.CompilationUnit.Template != null)
				{
					CollapseWhitespaceVisitor.Accept(subTemplateResult.CompilationUnit);
				}
			}
		}

		public void RegisterInMemoryContent(string path, string content)
		{
			RegisterInMemoryContent(null, path, content);
		}

		public void RegisterInMemoryContent(string basePath, string path, string content)
		{
			var fullName = GetFullPath(basePath, path);

			if (string.IsNullOrWhiteSpace(fullName))
				return;

			// A second registration for the same resolved path replaces the earlier content.
			if (_inMemoryContent.ContainsKey(fullName))
			{
				_inMemoryContent[fullName] = content;
			}
			else
			{
				_inMemoryContent.Add(fullName, content);
			}
		}

		public override string GetFileContent(string basePath, string path)
		{
			var fullName = GetFullPath(basePath, path);

			if (string.IsNullOrWhiteSpace(fullName))
				return null;

			// Checked before the disk, so registered content shadows a real file at the same path.
			if (_inMemoryContent.ContainsKey(fullName))
			{
				return _inMemoryContent[fullName];
			}
			
			if (!File.Exists(fullName))
				return null;

			Logger.Log.Debug(string.Format("DefaultEngineHost: Reading file contents for file {0}", fullName));

			string content;
			// The true argument lets a byte order mark choose the encoding.
			using (var reader = new StreamReader(fullName, true))
			{
				content = reader.ReadToEnd();
			}

			Logger.Log.Debug(string.Format("DefaultEngineHost: Finished reading file contents for file {0}", fullName));

			return content;
		}

		/// <summary>
		/// Example: with BasePath C:\Work, basePath Templates\Main.cst and path Sub/Child.cst, the
		/// base becomes C:\Work\Templates\Main.cst. Its extension makes it count as a file, so its
		/// directory is used and the result is C:\Work\Templates\Sub\Child.cst.
		/// </summary>
		public override string GetFullPath(string basePath, string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return null;

			// A null or empty basePath falls back to the host's BasePath; a relative one is
			// anchored at BasePath first.
			if (!string.IsNullOrEmpty(basePath))
			{
				if (!Path.IsPathRooted(basePath))
					basePath = Path.Combine(BasePath, basePath);

				if (Path.HasExtension(basePath))
					basePath = Path.GetDirectoryName(basePath);
			}
			else
				basePath = BasePath;

			if (string.IsNullOrWhiteSpace(basePath))
				return null;

			// Forward slashes become backslashes, and FileInfo.FullName normalizes segments such
			// as .. into an absolute path.
			var fileInfo = new FileInfo(Path.Combine(basePath, path.Replace('/', '\\')));

			return fileInfo.FullName;
		}
	}
}
