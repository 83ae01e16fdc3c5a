using System;
using System.Collections.Generic;

namespace SchemaExplorer
{
	/// <summary>
	/// A database read through a schema provider. Its tables, views and commands are read when first
	/// asked for; with DeepLoad, the columns, keys, indexes and parameters of each come with them.
	/// </summary>
	public class DatabaseSchema : SchemaObjectBase
	{
		private IDbSchemaProvider _provider;
		private Type _providerType;
		private string _connectionString;
		private TableSchemaCollection _tables;
		private SchemaObjectCollection<ViewSchema> _views;
		private SchemaObjectCollection<CommandSchema> _commands;

		public DatabaseSchema(IDbSchemaProvider provider, string connectionString) : base(null, null, string.Empty)
		{
			_database = this;
			_provider = provider;
			_providerType = provider.GetType();
			_connectionString = connectionString;
		}

		public IDbSchemaProvider Provider
		{
			get { return _provider ?? (_provider = (IDbSchemaProvider)Activator.CreateInstance(_providerType)); }
		}

		public string ConnectionString
		{
			get { return _connectionString; }
		}

		public bool DeepLoad { get; set; }

		/// <summary>Set by the SchemaSelector that made this database; the extension Selected() asks it.</summary>
		internal SchemaSelector Selector { get; set; }

		public TableSchemaCollection Tables
		{
			get
			{
				if (_tables == null)
				{
					_tables = new TableSchemaCollection(Provider.GetTables(_connectionString, this));
					if (DeepLoad)
						_tables.ForEach(table => table.Load());
				}
				return _tables;
			}
		}

		public SchemaObjectCollection<ViewSchema> Views
		{
			get
			{
				if (_views == null)
				{
					_views = new SchemaObjectCollection<ViewSchema>(Provider.GetViews(_connectionString, this));
					if (DeepLoad)
						_views.ForEach(view => view.Load());
				}
				return _views;
			}
		}

		public SchemaObjectCollection<CommandSchema> Commands
		{
			get
			{
				if (_commands == null)
				{
					_commands = new SchemaObjectCollection<CommandSchema>(Provider.GetCommands(_connectionString, this));
					if (DeepLoad)
						_commands.ForEach(command => command.Load());
				}
				return _commands;
			}
		}

		public List<IDbSchemaProvider> GetProviders()
		{
			return DataSourceManager.GetProviders();
		}
	}
}
