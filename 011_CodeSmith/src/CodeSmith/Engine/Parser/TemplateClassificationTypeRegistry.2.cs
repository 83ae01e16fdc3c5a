/*
 * Thread-safe store of classification types keyed by string. The new GetEnumerator yields only the
 * values, but only when called through this class type; enumerating it as a dictionary still
 * yields key/value pairs.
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
			return Values.GetEnumerator();
		}
	}
}
