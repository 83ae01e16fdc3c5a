/*
 * Serializable event data for a generation request: template file path, verbose and debug flags,
 * and a list of name/value context items that AddContextData appends to and returns.
 */
using System;
using System.Collections.Generic;

namespace CodeSmith.Engine
{
	[Serializable]
	public class GenerateEventArgs : EventArgs
	{
		public GenerateEventArgs()
		{
			ContextData = new List<ContextItem>();
		}

		public string FilePath { get; set; }

		public bool Verbose { get; set; }

		public bool Debug { get; set; }

		public ICollection<ContextItem> ContextData { get; private set; }

		public ContextItem AddContextData(string name, string value)
		{
			var item = new ContextItem { Name = name, Value = value };
			ContextData.Add(item);
			return item;
		}
	}
}
