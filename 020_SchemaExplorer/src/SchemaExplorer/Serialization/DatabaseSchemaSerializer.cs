using System;
using System.Linq;

namespace SchemaExplorer.Serialization
{
	public static class DatabaseSchemaSerializer
	{
		/// <summary>The database of the stored data source of that name (see DataSourceManager.DataSources).</summary>
		public static DatabaseSchema GetDatabaseSchemaFromName(string name)
		{
			DataSource dataSource = DataSourceManager.DataSources.FirstOrDefault(source => source.Name == name);
			if (dataSource == null)
				throw new ArgumentException("No data source is stored under the name '" + name + "'.", "name");
			return new DatabaseSchema(dataSource.Provider.CreateProvider(), dataSource.ConnectionString);
		}
	}
}
