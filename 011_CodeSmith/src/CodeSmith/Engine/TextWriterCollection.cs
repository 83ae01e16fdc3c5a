/*
 * A serializable list of TextWriter instances that adds no members beyond those of List.
 */
using System.Collections.Generic;
using System.IO;

namespace CodeSmith.Engine
{
    [System.Serializable]
    public class TextWriterCollection : List<TextWriter>
    {
    }
}
