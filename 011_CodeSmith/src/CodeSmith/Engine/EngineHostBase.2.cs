/*
 * Supplies the shared settings of an engine host (default namespace, class, base class, base path,
 * imports and assembly references) plus post-processing hooks that do nothing unless overridden.
 * The one-argument GetFileContent and GetFullPath pass a null base path to the two-argument
 * versions, which throw NotImplementedException here and must be overridden by a concrete host
 * such as DefaultEngineHost.
 */
using System;
using System.Collections.Generic;

using CodeSmith.Engine.Compiler;

namespace CodeSmith.Engine
{
	public abstract class EngineHostBase : IEngineHost
	{
		#region Constructors

		protected EngineHostBase()
		{
			// The sets are created here so derived constructors can add to them at once; HashSet
			// ignores duplicate entries.
			DefaultImports = new HashSet<string>();
			DefaultReferences = new HashSet<AssemblyReference>();
		}

		#endregion

		#region Public properties

		public string DefaultBaseClass
		{
			get;
			set;
		}

		public string DefaultNamespace
		{
			get;
			set;
		}

		public string DefaultClassName
		{
			get;
			set;
		}

		public string BasePath
		{
			get;
			set;
		}

		public ISet<string> DefaultImports
		{
			get;
			set;
		}

		public ISet<AssemblyReference> DefaultReferences
		{
			get;
			set;
		}

		#endregion

		#region Public methods

		public virtual void PostProcessParseResult(TemplateParseResult templateResult)
		{
		}

		public virtual void PostProcessCompileResult(CompileTemplateResult templateResult)
		{
		}

		public string GetFileContent(string path)
		{
			return GetFileContent(null, path);
		}

		public virtual string GetFileContent(string basePath, string path)
		{
			throw new NotImplementedException();
		}

		public string GetFullPath(string path)
		{
			return GetFullPath(null, path);
		}

		public virtual string GetFullPath(string basePath, string path)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
