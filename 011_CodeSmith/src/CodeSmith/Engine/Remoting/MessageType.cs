/*
 * Groups string constants used as message type identifiers, nested by area: Generator, Project and
 * Template. In Template each request string has a companion made by appending ".Complete", as
 * "Template.Compile" pairs with "Template.Compile.Complete". Generator values are all lowercase
 * and dotted, while Project and Template values start with a capitalized area name.
 */
using System;

namespace CodeSmith.Engine.Remoting
{
    public static class MessageType
    {
        #region Generator

        public static class Generator
        {
            /// <summary>
            /// These are const fields, so C# copies each value into every assembly that references
            /// it; changing a value means rebuilding those assemblies too.
            /// </summary>
            public const string Complete = "generator.complete";
            public const string Error = "generator.error";
            public const string OutputString = "generator.output";
            public const string Progress = "generator.progress";
            public const string StatusChanged = "generator.status";
            /// <summary>
            /// Has the same member name as Template.ActiveSnippetComplete but a different string,
            /// so references must name the nested class.
            /// </summary>
            public const string ActiveSnippetComplete = "generator.snippet.complete";
            public const string QuickStartComplete = "generator.quick.start.complete";
        }

        #endregion

        #region Project

        public static class Project
        {
            public const string Generate = "Project.Generate";
            public const string ManageOutput = "Project.Manage";
            public const string QuickStart = "Project.QuickStart";
        }

        #endregion

        #region Template

        public static class Template
        {
            public const string ActiveSnippet = "Template.Snippet";
            public const string ActiveSnippetComplete = "Template.Snippet.Complete";

            public const string Generate = "Template.Generate";
            public const string GenerateComplete = "Template.Generate.Complete";

            public const string Compile = "Template.Compile";
            public const string CompileComplete = "Template.Compile.Complete";

            public const string SavePropertySet = "Template.SavePropertySet";
            public const string SavePropertySetComplete = "Template.SavePropertySet.Complete";

            public const string LoadPropertySet = "Template.LoadPropertySet";
            public const string LoadPropertySetComplete = "Template.LoadPropertySet.Complete";

            public const string ResetProperties = "Template.ResetProperties";
            public const string ResetPropertiesComplete = "Template.ResetProperties.Complete";

            /// <summary>
            /// This pair starts with a lowercase "template." prefix, unlike the other Template
            /// values, and an ordinal string comparison treats the two prefixes as different.
            /// </summary>
            public const string RefreshProperties = "template.RefreshProperties";
            public const string RefreshPropertiesComplete = "template.RefreshProperties.Complete";
        }

        #endregion
    }
}
