/*
 * Holds one shared instance of each directive processor and finds the processor for a directive
 * name. Names and aliases live in separate case-insensitive maps, both filled once in the static
 * constructor. Lookups trim the name, try primary names first and fall back to aliases, returning
 * null when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace CodeSmith.Engine.Processors
{
    public static class DirectiveProcessorFactory
    {
		private static readonly Dictionary<string, IDirectiveProcessor> _processors;
		private static readonly Dictionary<string, IDirectiveProcessor> _processorsAliases;

		static DirectiveProcessorFactory()
		{
			_processors = new Dictionary<string, IDirectiveProcessor>(StringComparer.OrdinalIgnoreCase);
			_processorsAliases = new Dictionary<string, IDirectiveProcessor>(StringComparer.OrdinalIgnoreCase);

			_processors.Add("template", new TemplateDirectiveProcessor());
			_processors.Add("assembly", new AssemblyDirectiveProcessor());
			_processors.Add("register", new RegisterDirectiveProcessor());
			_processors.Add("property", new PropertyDirectiveProcessor());
			_processors.Add("map", new MapDirectiveProcessor());
			_processors.Add("xmlproperty", new XmlPropertyDirectiveProcessor());
			_processors.Add("import", new ImportDirectiveProcessor());

			foreach (IDirectiveProcessor processor in _processors.Values)
			{
				if (processor.Aliases.Count > 0)
				{
					foreach (var alias in processor.Aliases)
					{
						// Dictionary.Add throws on a repeated alias, which would fail the static
						// constructor and leave the factory unusable.
						_processorsAliases.Add(alias, processor);
					}
				}
			}
		}

		public static IDirectiveProcessor GetDirectiveProcessor(string name)
		{
			if (String.IsNullOrEmpty(name))
				return null;

			// Example: " Template " trims to Template and matches the template entry. CodeTemplate
			// misses the primary names and is found among the aliases.
			name = name.Trim();

			if (_processors.ContainsKey(name))
				return _processors[name];

			if (_processorsAliases.ContainsKey(name))
				return _processorsAliases[name];

			return null;
		}

		public static ICollection<IDirectiveProcessor> GetDirectiveProcessors()
		{
			// Returns each processor once, with no alias entries.
			return _processors.Values;
		}
    }
}
