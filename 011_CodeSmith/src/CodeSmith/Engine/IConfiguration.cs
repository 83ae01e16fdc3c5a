using System.IO;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Interface for Configuration objects that can be upgraded
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Configuration file that can be watched and upgraded to the current version.
        /// </summary>
        bool CanWatchFile { get; }

        FileInfo ConfigurationFile { get; }
        bool IsBackwardCompatible { get; }
        string ConfigurationVersion { get; set; }
        
        void LoadDefaultSettings();
        /// <summary>
        /// Takes the file by reference so an upgrade can move it to a new file.
        /// </summary>
        void UpgradeFile(ref FileInfo file);
        void UpgradeSettings();
    }
}
