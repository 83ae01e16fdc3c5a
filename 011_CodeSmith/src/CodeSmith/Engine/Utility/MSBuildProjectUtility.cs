/*
 * Holds constants for MSBuild item metadata names with their defaults, the item type used for
 * generation, and the targets import path. It also has two checks that look only at a path's file
 * extension.
 */
using System.IO;

namespace CodeSmith.Engine.Utility;

public class MSBuildProjectUtility
{
    public const string IncludeOutputsMetadataName = "IncludeOutputs";
    public const bool IncludeOutputsMetadataDefault = true;

    public const string HideOutputsMetadataName = "HideOutputs";
    public const bool HideOutputsMetadataDefault = false;

    public const string GenerateItemType = "Generate";

    /// <summary>
    /// The import that generating on build adds to a project: the task's targets, installed under
    /// the MSBuild extensions folder.
    /// </summary>
    public const string CodeSmithSafeImport = @"$(MSBuildExtensionsPath)\CodeSmith\CodeSmith.targets";

    /// <summary>
    /// Maps the extension case-insensitively: a.CS gives Compile, b.edmx gives EntityDeploy, c.xaml
    /// gives Page, and any other extension, or none, gives None.
    /// </summary>
    public static string GetDefaultItemType(string item)
    {
        string extension = Path.GetExtension(item) ?? string.Empty;

        switch (extension.ToLower())
        {
            case ".cs":
            case ".vb":
                return "Compile";
            case ".edmx":
                return "EntityDeploy";
            case ".xaml":
                return "Page";
            default:
                return "None";
        }
    }

    public static bool IsCSharpOrVisualBasicProjectFile(string fullPath)
    {
        // Null or whitespace returns false before Path.GetExtension is reached.
        if (string.IsNullOrWhiteSpace(fullPath))
            return false;

        string extension = Path.GetExtension(fullPath) ?? string.Empty;
        // The extension must be exactly .csproj or .vbproj, ignoring case.
        return extension.Equals(".csproj", System.StringComparison.OrdinalIgnoreCase) ||
               extension.Equals(".vbproj", System.StringComparison.OrdinalIgnoreCase);
    }
}
