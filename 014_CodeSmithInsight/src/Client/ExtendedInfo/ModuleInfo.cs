/*
 * Takes a snapshot of the assemblies loaded in the current application domain when the object is
 * constructed. For each one it keeps the full name, file location and, when available, product
 * version, and it can render that list as XML. Assemblies without a file location are never
 * listed. By default, names starting with System, Microsoft or mscorlib are left out as well.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using CodeSmith.Core.IO;

namespace CodeSmith.Insight.Client.ExtendedInfo
{
	public class ModuleInfo
	{
		public const string XmlNamespace = "http://schemas.vendor-tools.example/insight/moduledata";

		private List<ModuleInformation> _modules;

		public ModuleInfo() : this(true) { }

		/// <summary>
		/// The list is built here once, so changing IgnoreSystemAssemblies afterwards does not
		/// filter it again.
		/// </summary>
		public ModuleInfo(bool ignoreSystemAssemblies)
		{
			IgnoreSystemAssemblies = ignoreSystemAssemblies;
			GetLoadedModules();
		}

		private void GetLoadedModules()
		{
			_modules = new List<ModuleInformation>();

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				try
				{
					string fullName = assembly.FullName;
					// An empty Location excludes assemblies that were not loaded from a file.
					// Dynamic assemblies that throw on Location are skipped by the
					// NotSupportedException handler below.
					bool addModule = !string.IsNullOrEmpty(assembly.Location);

					// This is a plain case-insensitive prefix test on the full name, so an
					// assembly named SystemTools.Core is excluded too.
					if (addModule && IgnoreSystemAssemblies)
						addModule = !fullName.StartsWith("System", StringComparison.OrdinalIgnoreCase) && !fullName.StartsWith("Microsoft", StringComparison.OrdinalIgnoreCase) && !fullName.StartsWith("mscorlib", StringComparison.OrdinalIgnoreCase);

					if (addModule)
					{
						FileVersionInfo version = null;
						try
						{
							version = FileVersionInfo.GetVersionInfo(assembly.Location);
						}
						catch (FileNotFoundException)
						{
							// some dynamic assemblies will report they are have a location, but return not found when trying to get version info
							// ignore the exception
						}

						// A module is added even without version information. Its ProductVersion
						// then stays null, and ToXml omits that attribute.
						if (version != null)
							_modules.Add(new ModuleInformation(fullName, assembly.Location, version.ProductVersion));
						else
							_modules.Add(new ModuleInformation(fullName, assembly.Location));
					}
				}
				catch (NotSupportedException)
				{
					// an exception occurs when getting the location of a dynamic assembly
				}
			}
		}

		public bool IgnoreSystemAssemblies { get; set; }

		/// <summary>
		/// Projects lazily over the stored list, so each enumeration reads it afresh.
		/// </summary>
		public IEnumerable<string> LoadedModules
		{
			get
			{
				return _modules.Select(module => module.FullName);
			}
		}

		public static ModuleInfo Create()
		{
			return new ModuleInfo();
		}

		public static ModuleInfo Create(bool ignoreSystemAssemblies)
		{
			return new ModuleInfo(ignoreSystemAssemblies);
		}

		/// <summary>
		/// Writes a LoadedModules root in XmlNamespace with one Module element per stored entry,
		/// each holding the full name as text. Module is written without a namespace argument, so
		/// it takes the root's default namespace. Location and ProductVersion attributes appear
		/// only when non-empty.
		/// </summary>
		public string ToXml()
		{
			using (var writer = new StringEncodedWriter())
			{
				var xmlWriter = XmlWriter.Create(writer, ClientConstants.DefaultXmlWriterSettings);

				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("LoadedModules", XmlNamespace);

				foreach (var module in _modules)
				{
					xmlWriter.WriteStartElement("Module");
					if (!string.IsNullOrEmpty(module.Location))
						xmlWriter.WriteAttributeString("Location", module.Location);

					if (!string.IsNullOrEmpty(module.ProductVersion))
						xmlWriter.WriteAttributeString("ProductVersion", module.ProductVersion);

					xmlWriter.WriteString(module.FullName);
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndDocument();
				// Flushing and closing before ToString ensures all buffered output has reached the
				// string writer.
				xmlWriter.Flush();
				xmlWriter.Close();

				return writer.ToString();
			}
		}

		/// <summary>
		/// Immutable holder. The two-argument constructor leaves ProductVersion null.
		/// </summary>
		private class ModuleInformation
		{
			public string FullName { get; private set; }
			public string Location { get; private set; }
			public string ProductVersion { get; private set; }

			public ModuleInformation(string fullName, string location)
			{
				FullName = fullName;
				Location = location;
			}

			public ModuleInformation(string fullName, string location, string productVersion)
			{
				FullName = fullName;
				Location = location;
				ProductVersion = productVersion;
			}
		}
	}
}
