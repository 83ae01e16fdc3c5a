/*
 * Configuration-file collection of elements keyed by their name attribute. It allows add, remove
 * and clear entries in the config file, and when used through the generic interface it enumerates
 * the bare name strings instead of the element objects.
 */
using System.Collections.Generic;
using System.Configuration;

namespace CodeSmith.Insight.Client.Configuration
{
    public class StringConfigurationCollection : ConfigurationElementCollection, IEnumerable<string>
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new StringConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((StringConfigurationElement)element).Name;
        }

        /// <summary>
        /// This hides the base non-generic enumerator. A foreach over a
        /// StringConfigurationCollection variable gets the names in index order, while a loop
        /// through the non-generic IEnumerable still gets the element objects.
        /// </summary>
        public new IEnumerator<string> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return ((StringConfigurationElement)BaseGet(i)).Name;
            }
        }
    }
}
