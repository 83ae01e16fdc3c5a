/*
 * Exposes the shared Configuration.Instance under a typed generic wrapper kept only for older
 * callers.
 */
namespace CodeSmith.Engine
{
  using System;
  using System.Security.Permissions;

  using CodeSmith.Core;

  [Obsolete]
  public abstract class ConfigurationBase<T> where T : ConfigurationBase
  {
    [Obsolete]
    public static T Instance
    {
      // The as cast yields null when the current instance is not a T.
      get { return Configuration.Instance as T; }
    }

    [Obsolete]
    public static void LoadSettings()
    {
    }

    [Obsolete]
    public static void SaveSettings()
    {
      // Only raises SettingChanged with Configuration.Instance as sender; nothing is written.
      EventHandler handler = SettingChanged;
      if (handler != null) handler(Configuration.Instance, new EventArgs());
    }

    [Obsolete]
    public static event EventHandler SettingChanged;

    protected ConfigurationBase()
    {
    }
  }
}
