/*
 * Serializable payload for a generate request, holding a file path, verbose and debug flags, and a
 * list of name/value context items that starts empty and grows through AddContextData.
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
			this.ContextData = new List<ContextItem>();
		}

		public string FilePath { get; set; }

		public bool Verbose { get; set; }

        public bool Debug { get; set; }

        public ICollection<ContextItem> ContextData { get; private set; }

		public ContextItem AddContextData(string name, string value)
		{
			var contextItem = new ContextItem { Name = name, Value = value };

			this.ContextData.Add(contextItem);

			return contextItem;
		}
	}
}
