/*
 * Delegate signature for rendering into a TextWriter given a Control container.
 */
using System.IO;

namespace CodeSmith.Engine
{
    public delegate void RenderMethod(TextWriter writer, Control container);
}
