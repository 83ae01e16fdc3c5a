/*
 * Keeps a static registry that maps directive names to a single shared processor instance for each
 * directive. Lookups ignore case. The registry is filled once, in the static constructor. A second
 * table is built there from each processor's Aliases, so GetDirectiveProcessor can resolve an
 * alias after the primary name fails.
 */
using System;
using System.Collections.Generic;
using Directives;

namespace CodeSmith.Engine.Processors
{
    public static class DirectiveProcessorFactory
    {
        /// <summary>
        /// Case-insensitive, so "Property", "property" and "PROPERTY" all reach the same entry.
        /// Each processor instance is shared by every lookup.
        /// </summary>
        private static readonly Dictionary<string, IDirectiveProcessor> _processors =
            new Dictionary<string, IDirectiveProcessor>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, IDirectiveProcessor> _processorsByAlias =
            new Dictionary<string, IDirectiveProcessor>(StringComparer.OrdinalIgnoreCase);

        static DirectiveProcessorFactory()
        {
            _processors.Add("template", new TemplateDirectiveProcessor());
            _processors.Add("assembly", new AssemblyDirective());
            _processors.Add("register", new RegisterDirectiveProcessor());
            _processors.Add("property", new PropertyDirective());
            _processors.Add("map", new MapDirective());
            _processors.Add("xmlproperty", new XmlPropertyDirective());
            _processors.Add("import", new ImportDirectiveProcessor());

            // Dictionary.Add throws on a duplicate key, so two processors sharing an alias would
            // make the static constructor fail; callers would then get a
            // TypeInitializationException.
            foreach (var processor in _processors.Values)
            {
                if (processor.Aliases.Count <= 0)
                    continue;

                foreach (string displayName in processor.Aliases)
                    _processorsByAlias.Add(displayName, processor);
            }
        }

        /// <summary>
        /// Returns null for a null or empty name. Otherwise the name is trimmed, then checked
        /// against primary names and then aliases, so " CodeTemplate " resolves through its alias
        /// to TemplateDirectiveProcessor. An unknown name also returns null.
        /// </summary>
        public static IDirectiveProcessor GetDirectiveProcessor(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            name = name.Trim();

            if (_processors.ContainsKey(name))
                return _processors[name];

            if (_processorsByAlias.ContainsKey(name))
                return _processorsByAlias[name];

            return null;
        }

        /// <summary>
        /// Only primary entries are returned, so a processor reachable by an alias still appears
        /// once.
        /// </summary>
        public static ICollection<IDirectiveProcessor> GetDirectiveProcessors()
        {
            return _processors.Values;
        }
    }
}
