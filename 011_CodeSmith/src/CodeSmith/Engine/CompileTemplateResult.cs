/*
 * Collects the outcome of compiling one template: metadata, dependent files, errors and where the
 * compiled assembly lives. Each data constructor first runs the default constructor so every field
 * has a value, then copies values from its source: a fresh compile result, a cache entry or a
 * parse result. Each constructor ends by computing DependenciesHashCode, so
 * HaveDependenciesBeenModified later compares against the state of the files at construction time.
 * CreateTemplateInstance needs Success and goes through CompiledAssembly, which loads the assembly
 * from PathToAssembly on first use.
 */
namespace CodeSmith.Engine
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Reflection;

  using CodeSmith.Core.Extensions;
  using CodeSmith.Engine.Compiler;

  public class CompileTemplateResult
  {
    /// <summary>
    /// Backing field for CompiledAssembly; stays null until that getter first loads the assembly.
    /// </summary>
    private Assembly _compiledAssembly;

    /// <summary>
    /// Gives every property a non-null default, so the chained constructors only overwrite what
    /// their source provides.
    /// </summary>
    public CompileTemplateResult()
    {
      this.Errors = new TemplateErrorCollection();
      this.Language = string.Empty;
      this.TargetLanguage = string.Empty;
      this.Description = string.Empty;
      this.Encoding = string.Empty;
      this.CompilerVersion = string.Empty;
      this.OutputType = CodeTemplateOutputType.Normal;
      this.CodeBehind = string.Empty;
      this.FullPath = string.Empty;
      // Paths differing only by letter case count as one dependency here.
      this.FileDependencies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      this.Duration = TimeSpan.Zero;

      // With no dependencies this is 0, without touching the file system.
      this.DependenciesHashCode = CalculateDependenciesHashCode();
    }

    public CompileTemplateResult(CompileResult result, TimeSpan duration)
      : this()
    {
      this.FullPath = result.Metadata["FullPath"];
      this.Language = result.Metadata["Language"];
      this.CodeBehind = result.Metadata["CodeBehind"];
      this.TargetLanguage = result.Metadata["TargetLanguage"];
      this.Encoding = result.Metadata["TemplateEncoding"];
      this.Description = result.Metadata["Description"];
      this.FullTypeName = result.Metadata["FullTypeName"];
      this.PathToAssembly = result.PathToAssembly;
      this.CompilerVersion = result.CompilerVersion;
      this.FileDependencies = result.FileDependencies;
      this.IsFromCache = result.IsFromCache;
      this.OutputDirectory = Path.GetDirectoryName(result.PathToAssembly);
      // Parsing ignores case, so "normal" maps to Normal; a name that is not a member makes
      // Enum.Parse throw.
      this.OutputType = (CodeTemplateOutputType) Enum.Parse(typeof(CodeTemplateOutputType), result.Metadata["OutputType"], true);

      // Builds a new collection with result.Errors added through its collection initializer.
      this.Errors = new TemplateErrorCollection { result.Errors };

      this.Duration = duration;
      this.DependenciesHashCode = CalculateDependenciesHashCode();
    }

    /// <summary>
    /// Errors is never set here, so it stays the empty collection from the default constructor and
    /// Success is true for a cached result.
    /// </summary>
    public CompileTemplateResult(CacheEntry cacheEntry, TimeSpan duration)
      : this()
    {
      this.FullPath = cacheEntry.Metadata["FullPath"];
      this.Language = cacheEntry.Metadata["Language"];
      this.CodeBehind = cacheEntry.Metadata["CodeBehind"];
      this.TargetLanguage = cacheEntry.Metadata["TargetLanguage"];
      this.Encoding = cacheEntry.Metadata["TemplateEncoding"];
      this.Description = cacheEntry.Metadata["Description"];
      this.FullTypeName = cacheEntry.Metadata["FullTypeName"];
      this.PathToAssembly = cacheEntry.PathToAssembly;
      this.CompilerVersion = cacheEntry.CompilerVersion;
      this.FileDependencies = cacheEntry.FileDependencies;
      this.IsFromCache = true;
      this.OutputDirectory = Path.GetDirectoryName(cacheEntry.PathToAssembly);
      this.OutputType = (CodeTemplateOutputType) Enum.Parse(typeof(CodeTemplateOutputType), cacheEntry.Metadata["OutputType"], true);

      this.Duration = duration;
      this.DependenciesHashCode = CalculateDependenciesHashCode();
    }

    /// <summary>
    /// PathToAssembly, OutputDirectory and FullTypeName are not set here and remain null.
    /// </summary>
    public CompileTemplateResult(TemplateParseResult parseResult, TimeSpan duration)
      : this()
    {
      this.FullPath = parseResult.FullPath;
      this.Language = parseResult.Language;
      this.CodeBehind = parseResult.CodeBehind;
      this.TargetLanguage = parseResult.TargetLanguage;
      this.Encoding = parseResult.Encoding;
      this.Description = parseResult.Description;
      this.CompilerVersion = parseResult.CompilerVersion;

      // Adds into the case-insensitive set from the default constructor, so case-only duplicates
      // collapse.
      foreach (string file in parseResult.GetFileDependencies())
      {
        this.FileDependencies.Add(file);
      }

      this.IsFromCache = false;

      this.Errors = parseResult.Errors;

      this.Duration = duration;
      this.DependenciesHashCode = CalculateDependenciesHashCode();
    }

    public bool Success
    {
      get
      {
        // Only entries flagged IsError count, so warnings alone still give true, as does an empty
        // collection.
        return this.Errors.Count(templateError => templateError.IsError) == 0;
      }
    }

    /// <summary>
    /// Recomputes the hash over the current dependency files and reports a change whenever it
    /// differs from the value stored at construction.
    /// </summary>
    public bool HaveDependenciesBeenModified()
    {
      return DependenciesHashCode != CalculateDependenciesHashCode();
    }

    private int CalculateDependenciesHashCode()
    {
      return this.FileDependencies.Count > 0 ? Util.GetFilesHashCode(this.FileDependencies) : 0;
    }

    public int DependenciesHashCode { get; private set; }

    public TemplateErrorCollection Errors { get; private set; }

    public string Language { get; private set; }

    public string TargetLanguage { get; private set; }

    public string Description { get; private set; }

    public string Encoding { get; private set; }

    public string CompilerVersion { get; private set; }

    public CodeTemplateOutputType OutputType { get; private set; }

    public string CodeBehind { get; private set; }

    public string FullPath { get; private set; }

    public ISet<string> FileDependencies { get; private set; }

    public string PathToAssembly { get; private set; }

    public string OutputDirectory { get; private set; }

    public bool IsFromCache { get; private set; }

    public string FullTypeName { get; private set; }

    public TimeSpan Duration { get; private set; }

    public CodeTemplate CreateTemplateInstance()
    {
      if (!this.Success)
          throw new InvalidOperationException("Unable to create template instance due to compile errors.");

      CodeTemplate template = null;

      // Resolves FullTypeName case-insensitively in the loaded assembly; if the type is not a
      // CodeTemplate, the as cast leaves template null and null is returned.
      Action createAction = () =>
                              {
                                Type type = this.CompiledAssembly.GetType(this.FullTypeName, true, true);
                                if (type != null)
                                  template = Activator.CreateInstance(type) as CodeTemplate;
                              };

      // The whole lookup and creation runs again through RetryUtil.Retry if it fails.
      RetryUtil.Retry(createAction, 2, 100);

      return template;
    }

    /// <summary>
    /// Loads once; later calls return the cached assembly.
    /// </summary>
    public Assembly CompiledAssembly
    {
      get
      {
        if(_compiledAssembly == null)
          _compiledAssembly = Assembly.LoadFrom(PathToAssembly);

        return _compiledAssembly;
      }
    }
  }
}
