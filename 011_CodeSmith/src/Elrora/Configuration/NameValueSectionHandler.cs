using System.Configuration;
using System.Collections.Specialized;
using System.Xml;

namespace Elrora.Configuration
{
	/// <summary>
	/// Configuration section handler for a System.Collections.Specialized.NameValueCollection
	/// </summary>
	/// <seealso cref="System.Collections.Specialized.NameValueCollection"/>
	/// <seealso cref="System.Configuration.DictionarySectionHandler"/>
	public class NameValueSectionHandler : IConfigurationSectionHandler
	{
		/// <summary>
		/// Create a section handler with inheritance behavior.
		/// </summary>
		public NameValueSectionHandler() {}

		/// <summary>
		/// Creates a new <see cref="NameValueCollection"/> for storing configuration
		/// section settings.
		/// </summary>
		/// <param name="parent">Parent object.</param>
		/// <param name="configContext">Configuration context object.</param>
		/// <param name="section">Section XML node with merged information from Web.config.</param>
		/// <returns>
		/// A new <see cref="NameValueCollection"/> instance with configuration section settings.
		/// </returns>
		/// <exception cref="ConfigurationException" />
		public object Create(object parent, object configContext, XmlNode section)
		{
			NameValueCollection collection;

			// A parent collection from an outer config level is copied first, so child levels add
			// to, remove from or clear inherited values.
			if (parent is ImmutableNameValueCollection)
				collection = new ImmutableNameValueCollection(parent as ImmutableNameValueCollection);
			else
				collection = new ImmutableNameValueCollection();

			foreach (XmlNode node in section.ChildNodes)
			{
				switch (node.Name)
				{
					case "addValues":
						// Both attributes are required; a missing value attribute still reports
						// the name message.
						if (node.Attributes["name"] == null)
							throw new ConfigurationException("name required in addValues element", node);
						if (node.Attributes["value"] == null)
							throw new ConfigurationException("name required in addValues element", node);

						collection.Add(node.Attributes["name"].InnerText, node.Attributes["value"].InnerText);
						break;
					case "removeValues":
						if (node.Attributes["name"] == null)
							throw new ConfigurationException("name required in removeValues element", node);

						// Removing an absent name is allowed and changes nothing.
						collection.Remove(node.Attributes["name"].InnerText);
						break;
					case "clearValues":
						// Clear also drops inherited values, so only entries after it remain.
						collection.Clear();
						break;
				}
			}

			((ImmutableNameValueCollection)collection).SetReadOnly();

			// The collection is read only, so callers cannot alter settings shared between config
			// lookups.
			return collection;
		}

		private class ImmutableNameValueCollection : NameValueCollection
		{
			public ImmutableNameValueCollection() {}

			/// <summary>
			/// Copying lets the new level edit its own collection while the parent stays read only.
			/// </summary>
			public ImmutableNameValueCollection(ImmutableNameValueCollection collection) : base(collection)
			{}

			public void SetReadOnly()
			{
				base.IsReadOnly = true;
			}
		}
	}
}
