using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace SchemaExplorer
{
	/// <summary>
	/// The schema providers that are installed and the data sources that are stored.
	/// </summary>
	public static class DataSourceManager
	{
		/// <summary>
		/// The data sources of the file that the appSettings key "SchemaExplorer.DataSources" names
		/// (relative to the program's folder; else DataSources.xml in the user's SchemaExplorer folder):
		/// &lt;DataSources&gt;&lt;DataSource Name="..." Provider="type name" ConnectionString="..." /&gt;&lt;/DataSources&gt;.
		/// Read anew on each call; none when the file is missing.
		/// </summary>
		public static List<DataSource> DataSources
		{
			get
			{
				string path = DataSourcesFile;
				if (!File.Exists(path))
					return new List<DataSource>();
				return XDocument.Load(path).Root.Elements("DataSource")
					.Select(e => new DataSource((string)e.Attribute("Name"), new SchemaProvider((string)e.Attribute("Provider")), (string)e.Attribute("ConnectionString")))
					.ToList();
			}
		}

		/// <summary>
		/// Writes the data sources to the file that DataSources reads (the Visual Studio package's
		/// data-source manager saves there).
		/// </summary>
		public static void Save(IEnumerable<DataSource> dataSources)
		{
			string path = DataSourcesFile;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			new XDocument(new XElement("DataSources", dataSources.Select(source => new XElement("DataSource",
				new XAttribute("Name", source.Name), new XAttribute("Provider", source.Provider.TypeName), new XAttribute("ConnectionString", source.ConnectionString ?? ""))))).Save(path);
		}

		private static string DataSourcesFile
		{
			get
			{
				string setting = ConfigurationManager.AppSettings["SchemaExplorer.DataSources"];
				return setting != null ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, setting)
					: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SchemaExplorer", "DataSources.xml");
			}
		}

		/// <summary>
		/// The classes that implement IDbSchemaProvider in this assembly and in the *SchemaProvider.dll
		/// assemblies beside it.
		/// </summary>
		public static IEnumerable<SchemaProvider> FindProviders()
		{
			Assembly own = typeof(DataSourceManager).Assembly;
			IEnumerable<Assembly> assemblies = new[] { own }.Concat(Directory.GetFiles(Path.GetDirectoryName(own.Location), "*SchemaProvider.dll").Select(Assembly.LoadFrom));
			return assemblies.SelectMany(assembly => assembly.GetExportedTypes())
				.Where(type => type.IsClass && !type.IsAbstract && typeof(IDbSchemaProvider).IsAssignableFrom(type))
				.Select(type => new SchemaProvider(type.AssemblyQualifiedName));
		}

		/// <summary>One instance of each provider that FindProviders finds.</summary>
		public static List<IDbSchemaProvider> GetProviders()
		{
			return FindProviders().Select(provider => provider.CreateProvider()).ToList();
		}
	}

	/// <summary>
	/// A stored database: its name, provider and connection string.
	/// </summary>
	public class DataSource
	{
		public DataSource(string name, SchemaProvider provider, string connectionString)
		{
			Name = name;
			Provider = provider;
			ConnectionString = connectionString;
		}

		public string Name { get; private set; }

		public SchemaProvider Provider { get; private set; }

		public string ConnectionString { get; private set; }
	}
}
