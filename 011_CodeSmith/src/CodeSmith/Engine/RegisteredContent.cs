namespace CodeSmith.Engine
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Template text registered with a host in place of its file, such as an editor's unsaved text.
  /// A name is stored under the host's full path for it, so "a.cst" and the absolute path of the
  /// same file are one entry; paths are compared ignoring case, as the engine compares them
  /// elsewhere.
  /// </summary>
  public class RegisteredContent
  {
    private readonly EngineHostBase _host;
    private readonly Dictionary<string, string> _content = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public RegisteredContent(EngineHostBase host)
    {
      this._host = host;
    }

    /// <summary>
    /// Null for a name nothing was registered under.
    /// </summary>
    public string this[string path]
    {
      get
      {
        string content;
        return this._content.TryGetValue(this.GetKey(path), out content) ? content : null;
      }
      set
      {
        this._content[this.GetKey(path)] = value;
      }
    }

    public int Count
    {
      get { return this._content.Count; }
    }

    public bool ContainsKey(string path)
    {
      return !string.IsNullOrEmpty(path) && this._content.ContainsKey(this.GetKey(path));
    }

    public void Clear()
    {
      this._content.Clear();
    }

    /// <summary>
    /// True when each registered text is the same as the file it stands for, so a build of the
    /// files on disk also fits the registered text.
    /// </summary>
    public bool IsOriginalContent()
    {
      return this._content.All(item => string.Equals(item.Value, this._host.GetContent(item.Key, false), StringComparison.Ordinal));
    }

    /// <summary>
    /// Built from the registered names and texts, so the same registrations give the same value
    /// in any order and any process.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = 0;
      foreach (var item in this._content)
        hash ^= StringComparer.OrdinalIgnoreCase.GetHashCode(item.Key) * 31 + (item.Value ?? string.Empty).GetHashCode();

      return hash;
    }

    private string GetKey(string path)
    {
      return this._host.GetFullPath(path) ?? path;
    }
  }
}
