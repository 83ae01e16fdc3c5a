/*
 * Maps a language name to a CodeDom provider. Visual Basic and C# aliases go to the Roslyn-based
 * providers, and any other name goes to the framework's CodeDomProvider.CreateProvider. Each of
 * the two Roslyn providers is passed through SetCompilerPath before it is returned. That method
 * reads private fields by reflection to find where the provider expects its compiler. When that
 * file does not exist, it points the provider at a roslyn folder under the configured application
 * directory.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using CodeSmith.Core;
using CodeSmith.Core.Util;

namespace CodeSmith.Engine.Utility;

using Microsoft.CodeDom.Providers.DotNetCompilerPlatform;

public static class CodeDom
{
    public static CodeDomProvider CreateProvider(string language)
    {
        // Null falls back to C#, and trimming plus lowercasing lets " CS " match the "cs" case.
        if (language == null)
            language = "c#";

        language = language.Trim().ToLower();

        switch (language)
        {
            case "vb":
            case "visualbasic":
            case "vbnet":
                return CreateVisualBasicProvider();
            case "c#":
            case "cs":
            case "csharp":
                return CreateCSharpProvider();
            default:
                // Any other name goes to the framework lookup, which throws when no provider is
                // registered for that language.
                return CodeDomProvider.CreateProvider(language);
        }
    }

    private static VBCodeProvider CreateVisualBasicProvider()
    {
        var provider = new VBCodeProvider();

        SetCompilerPath(provider);

        return provider;
    }

    private static CSharpCodeProvider CreateCSharpProvider()
    {
        var provider = new CSharpCodeProvider();

        SetCompilerPath(provider);

        return provider;
    }

    private static void SetCompilerPath(CodeDomProvider codeDomProvider)
    {
        // Each lookup returns early when its private field is not found, so a provider with
        // different internals is returned unchanged.
        object compilerSettings = codeDomProvider.GetType().GetField("_compilerSettings", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(codeDomProvider);
        if (compilerSettings == null) return;

        FieldInfo field = compilerSettings.GetType().GetField("_compilerFullPath", BindingFlags.Instance | BindingFlags.NonPublic);
        if (field == null) return;

        string originalCompilerFullPath = (string)field.GetValue(compilerSettings);
        // A compiler path that already exists is kept; only a path to a missing file is
        // redirected.
        if (File.Exists(originalCompilerFullPath)) return;

        string applicationDirectory = Configuration.Instance.ApplicationDirectory;
        if (string.IsNullOrEmpty(applicationDirectory)) return;

        // A roslyn folder directly under the application directory is preferred over bin\roslyn,
        // and if neither exists the path is left as it was.
        if (Directory.Exists(Path.Combine(applicationDirectory, "roslyn")))
        {
            applicationDirectory = Path.Combine(applicationDirectory, "roslyn");
        }
        else if (Directory.Exists(Path.Combine(applicationDirectory, "bin", "roslyn")))
        {
            applicationDirectory = Path.Combine(applicationDirectory, "bin", "roslyn");
        }
        else
        {
            return;
        }

        // Only the folder changes and the file name is kept, so old\dir\name.exe becomes <roslyn
        // folder>\name.exe.
        string newCompilerFullPath = Path.Combine(applicationDirectory, Path.GetFileName(originalCompilerFullPath));
        field.SetValue(compilerSettings, newCompilerFullPath);
    }
}
