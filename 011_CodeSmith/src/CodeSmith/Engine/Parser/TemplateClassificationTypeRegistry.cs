/*
 * Stores classification types by key; enumerating it yields the types themselves rather than
 * key-value pairs.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using ActiproSoftware.Text;

namespace CodeSmith.Engine.Parser
{
	public class TemplateClassificationTypeRegistry : ConcurrentDictionary<string, IClassificationType>, IClassificationTypeRegistry
	{
		public new IEnumerator<IClassificationType> GetEnumerator()
		{
			return this.Values.GetEnumerator();
		}
	}
}
