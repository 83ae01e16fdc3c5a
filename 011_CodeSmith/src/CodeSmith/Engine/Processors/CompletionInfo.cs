/*
 * Describes what value completion applies to a directive attribute, as a CompletionType plus an
 * untyped Tag whose meaning depends on that type. The Tag can be a string array of fixed items, a
 * Type to filter or enumerate, or a file-dialog filter string. Shared static instances cover
 * common attribute kinds, and factory methods build instances that carry a caller-supplied Tag.
 * Type has a private setter, so only code in this class chooses it.
 */
using System;
using System.Text;

namespace CodeSmith.Engine.Processors
{
    public class CompletionInfo
    {
        public static CompletionInfo TemplateLanguage = 
            new CompletionInfo 
            { 
                Tag = new string[] {"C#", "VB", "JavaScript"},
                Type = CompletionType.StaticItems
            };

        public static CompletionInfo TargetLanguage = 
            new CompletionInfo 
            { 
                Tag = new string[] { "C#", "VB", "JavaScript", "HTML", "XML", "SQL", "CSS", "Java", "PHP", "Python", "Perl", "Pascal", "C", "C++" },
                Type = CompletionType.StaticItems
            };

        public static CompletionInfo CompilerVersion = 
            new CompletionInfo
            {
                Tag = new string[] { "v4.0", "v3.5", "v2.0" },
                Type = CompletionType.StaticItems
            };

        /// <summary>
        /// This cache is declared above Encoding so that its null initializer runs first. Static
        /// initializers run in textual order, so the array that GetEncodings stores while Encoding
        /// is initialized is not overwritten afterwards.
        /// </summary>
        private static string[] _encodings = null;
        public static CompletionInfo Encoding =
            new CompletionInfo
            {
                Tag = GetEncodings(),
                Type = CompletionType.StaticItems
            };

        /// <summary>
        /// On the first call, builds an array holding the Name of each encoding the runtime
        /// reports, in the order returned. Later calls return that same array.
        /// </summary>
        private static string[] GetEncodings()
        {
            if (_encodings == null)
            {
                var encodings = System.Text.Encoding.GetEncodings();
                _encodings = new string[encodings.Length];
                for (int i = 0; i < encodings.Length; i++)
                    _encodings[i] = encodings[i].Name;
            }
            return _encodings;
        }

        /// <summary>
        /// The Tag is the Type used to filter completion candidates.
        /// </summary>
        public static CompletionInfo FilteredType(Type baseType)
        {
            return new CompletionInfo { Type = CompletionType.Type, Tag = baseType };
        }

        public static CompletionInfo FilteredMethod(Type @delegate)
        {
            return new CompletionInfo { Type = CompletionType.Type, Tag = @delegate };
        }

        public static CompletionInfo Enum(Type enumType)
        {
            return new CompletionInfo { Type = CompletionType.Enum, Tag = enumType };
        }

        /// <summary>
        /// The Tag is a file-dialog filter string made of label|pattern pairs, such as the .csmap
        /// filter passed by MapDirectiveProcessor.
        /// </summary>
        public static CompletionInfo FilteredFilePath(string filter)
        {
            return new CompletionInfo { Type = CompletionType.FilePath, Tag = filter };
        }

        /// <summary>
        /// Stores a reference to the caller's array rather than a copy, so later changes to that
        /// array show up in the completion items.
        /// </summary>
        public static CompletionInfo StaticItems(string[] items)
        {
            return new CompletionInfo { Type = CompletionType.StaticItems, Tag = items };
        }

        public static CompletionInfo Assembly = new CompletionInfo { Type = CompletionType.Assembly };
        public static CompletionInfo AnyType = new CompletionInfo { Type = CompletionType.Type };
        public static CompletionInfo Namespace = new CompletionInfo { Type = CompletionType.Namespace };
        public static CompletionInfo Boolean = new CompletionInfo { Type = CompletionType.Boolean };
        public static CompletionInfo InitializerExpression = new CompletionInfo { Type = CompletionType.InitializerExpression };
        public static CompletionInfo Category = new CompletionInfo { Type = CompletionType.Category };
        public static CompletionInfo FilePath = new CompletionInfo { Type = CompletionType.None };
        public static CompletionInfo XmlElement = new CompletionInfo { Type = CompletionType.XmlElement };
        public static CompletionInfo None = new CompletionInfo { Type = CompletionType.None };

        public CompletionType Type { get; private set; }
        /// <summary>
        /// An untyped payload that is read according to Type. It is null for the shared instances
        /// that set no Tag.
        /// </summary>
        public object Tag { get; set; }
    }
}
