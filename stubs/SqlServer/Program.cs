// Stand-in for Microsoft SQL Server: starts the TDS server with the settings of App.config, each
// overridable on the command line as Key=Value (Listen, User, Password, Backend).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TdsServer server = new TdsServer(Settings(ConfigurationManager.AppSettings.AllKeys, k => ConfigurationManager.AppSettings[k], args));
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on " + server.EndPoint);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>The settings of an exe's config file (as the tests read them), then Key=Value arguments.</summary>
        public static Dictionary<string, string> Settings(string exePath, params string[] args)
        {
            KeyValueConfigurationCollection s = ConfigurationManager.OpenExeConfiguration(exePath).AppSettings.Settings;
            return Settings(s.AllKeys, k => s[k].Value, args);
        }

        private static Dictionary<string, string> Settings(string[] keys, Func<string, string> value, string[] args)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in keys) settings[key] = value(key);
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq > 0) settings[arg.Substring(0, eq)] = arg.Substring(eq + 1);
            }
            return settings;
        }
    }
}
