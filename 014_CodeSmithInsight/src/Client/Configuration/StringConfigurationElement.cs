/*
 * Configuration element with a single required name attribute that also serves as its key in
 * StringConfigurationCollection; the value is kept in the base class property bag.
 */
using System.Configuration;

namespace CodeSmith.Insight.Client.Configuration
{
    public class StringConfigurationElement : ConfigurationElement
    {
        public StringConfigurationElement()
        {
        }

        public StringConfigurationElement(string name)
        {
            Name = name;
        }

        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }
    }
}
