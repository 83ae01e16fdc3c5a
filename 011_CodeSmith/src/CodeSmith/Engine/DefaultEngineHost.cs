/*
 * Supplies template content and file paths relative to a base directory, plus default references,
 * imports and namespace. The constructor validates the base directory and fills the defaults.
 * GetContent resolves the path through GetFullPath, then prefers registered content over reading
 * the file from disk. PostProcessParseResult collapses whitespace in a parsed template and its
 * sub-templates.
 */
namespace CodeSmith.Engine
{
  using System;
  using System.Collections.Generic;
  using System.IO;

  using CodeSmith.Engine.Compiler;
  using CodeSmith.Engine.Parser.Visitors;

  public class DefaultEngineHost : EngineHostBase
  {
    /// <summary>
    /// Static, so it is resolved by the first host created and then shared by all later ones.
    /// </summary>
    private static readonly ISet<AssemblyReference> _defaultAssemblyReferences = new HashSet<AssemblyReference>();

    public DefaultEngineHost(string basePath)
    {
      if (basePath == null)
        throw new ArgumentNullException("basePath", "basePath cannot be null.");

      if (!Directory.Exists(basePath))
        throw new ArgumentException("BasePath does not exist.", "basePath");

      this.BasePath = basePath.Trim();

      DefaultNamespace = "_CodeSmith";

      // Resolution runs only while the set is empty; if it resolved nothing, the next host tries
      // again.
      if(_defaultAssemblyReferences.Count == 0)
      {
        string[] defaultAssemblyNames =
            new[]
            {
              "System",
              "System.Core",
              "System.Xml",
              "System.Data",
              "System.Drawing",
              "System.Design",
              "Microsoft.VisualBasic",
              "System.Windows.Forms",
              "CodeSmith.Engine",
              "CodeSmith.Core"
            };

          IEnumerable<AssemblyReference> references = AssemblyResolver.Current.ResolveAssemblyPath(defaultAssemblyNames);
          foreach (AssemblyReference reference in references)
          {
              _defaultAssemblyReferences.Add(reference);
          }
      }

      // The same set object is assigned, so adding to DefaultReferences on one host changes it for
      // every DefaultEngineHost.
      DefaultReferences = _defaultAssemblyReferences;

      DefaultImports.Add("System");
      DefaultImports.Add("System.Data");
      DefaultImports.Add("System.Diagnostics");
      DefaultImports.Add("System.ComponentModel");
      DefaultImports.Add("Microsoft.VisualBasic");
      DefaultImports.Add("CodeSmith.Engine");
    }

    /// <summary>
    /// Skips any template or sub-template that is null or has no compilation unit or template node.
    /// </summary>
    public override void PostProcessParseResult(TemplateParseResult templateResult)
    {
      if(templateResult.CompilationUnit != null && templateResult.CompilationUnit.Template != null)
        CollapseWhitespaceVisitor.Accept(templateResult.CompilationUnit, true);

      foreach (TemplateParseResult subTemplate in templateResult.SubTemplates.Values)
      {
        if(subTemplate != null && subTemplate.CompilationUnit != null && subTemplate.CompilationUnit.Template != null)
          CollapseWhitespaceVisitor.Accept(subTemplate.CompilationUnit, true);
      }
    }

    public override string GetContent(string basePath, string path, bool useRegisteredContent = true)
    {
      string fullPath = GetFullPath(basePath, path);

      // When no full path can be built, the raw path is the lookup key for registered content.
      string key = !string.IsNullOrWhiteSpace(fullPath) ? fullPath : path;

      if(useRegisteredContent && RegisteredContent.ContainsKey(key))
        return RegisteredContent[key];

      if (!string.IsNullOrWhiteSpace(fullPath) && File.Exists(fullPath))
      {
          string content;
          // The reader detects encoding from a byte order mark.
          using (StreamReader sr = new StreamReader(fullPath, true))
          {
              content = sr.ReadToEnd();
          }

          return content;
      }

      // Null when the content is neither registered nor an existing file.
      return null;
    }

    /// <summary>
    /// A relative basePath is taken under BasePath, and one with an extension is treated as a file
    /// whose directory is used. Example: BasePath "C:\t", basePath "sub\a.cst", path "inc/b.cst"
    /// gives "C:\t\sub\a.cst", then "C:\t\sub", then "C:\t\sub\inc\b.cst".
    /// </summary>
    public override string GetFullPath(string basePath, string path)
    {
      if (string.IsNullOrWhiteSpace(path))
        return null;

      path = path.Trim();
      if(!string.IsNullOrEmpty(basePath))
      {
        basePath = basePath.Trim();
        if(!Path.IsPathRooted(basePath))
        {
          basePath = Path.Combine(BasePath, basePath);
        }

        if (Path.HasExtension(basePath))
        {
          basePath = Path.GetDirectoryName(basePath);
        }
      }
      else
      {
        basePath = BasePath;
      }

      if (string.IsNullOrWhiteSpace(basePath))
        return null;

      try
      {
        // Forward slashes become backslashes before combining.
        FileInfo file = new FileInfo(Path.Combine(basePath, path.Replace('/','\\')));
        return file.FullName;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Returns the template's directory if it exists, else the system temp folder; a null path also
    /// gives temp.
    /// </summary>
    internal static string GetDirectoryOrTempPath(string templateFullPath)
    {
      if(templateFullPath == null)
        return Path.GetTempPath();

      string directory = Path.GetDirectoryName(templateFullPath);
      if (directory != null && Directory.Exists(directory))
        return directory;

      return Path.GetTempPath();
    }
  }
}
