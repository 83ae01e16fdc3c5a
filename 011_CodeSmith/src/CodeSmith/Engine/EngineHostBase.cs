/*
 * Base host that holds the defaults templates compile with and funnels its convenience overloads
 * into two abstract methods, GetContent and GetFullPath, that derived hosts implement. The
 * post-processing hooks do nothing unless overridden.
 */
namespace CodeSmith.Engine
{
  using System.Collections.Generic;
  using System.IO;

  using CodeSmith.Engine.Compiler;

  public abstract class EngineHostBase : IEngineHost
  {
    protected EngineHostBase()
    {
      this.DefaultImports = new HashSet<string>();
      this.DefaultReferences = new HashSet<AssemblyReference>();
      // The registry is built with a reference to this host.
      this.RegisteredContent = new RegisteredContent(this);
    }

    public string DefaultBaseClass { get; set; }

    public string DefaultNamespace { get; set; }

    public string DefaultClassName { get; set; }

    public string BasePath { get; set; }

    public ISet<string> DefaultImports { get; set; }

    public ISet<AssemblyReference> DefaultReferences { get; set; }

    public virtual void PostProcessParseResult(TemplateParseResult templateResult)
    {
    }

    public virtual void PostProcessCompileResult(CompileTemplateResult templateResult)
    {
    }

    public RegisteredContent RegisteredContent { get; private set; }

    /// <summary>
    /// Passing a null basePath makes the implementation fall back to its own base path.
    /// </summary>
    public string GetContent(string path, bool useRegisteredContent = true)
    {
      return this.GetContent(null, path, useRegisteredContent);
    }

    public abstract string GetContent(string basePath, string path, bool useRegisteredContent = true);

    public string GetFileContent(string path)
    {
      return this.GetContent(path);
    }

    public string GetFileContent(string basePath, string path)
    {
      return this.GetContent(basePath, path);
    }

    public string GetFullPath(string path)
    {
      return this.GetFullPath(null, path);
    }

    public abstract string GetFullPath(string basePath, string path);

    /// <summary>
    /// Checks the path as given against registered keys and the disk, without resolving it through
    /// GetFullPath.
    /// </summary>
    public virtual bool ContentExists(string path)
    {
      if(string.IsNullOrEmpty(path))
        return false;

      return this.RegisteredContent.ContainsKey(path) || File.Exists(path);
    }
  }
}
