/*
 * Models a stored procedure whose parameters and result sets are fetched from the database's
 * provider on first read and then kept, so later schema changes are not seen. ParameterSchema and
 * CommandResultSchema take their database and owner from their command. A result set's columns
 * start empty and are filled by whoever creates it.
 */
using System;
using System.Data;

namespace SchemaExplorer
{
	/// <summary>
	/// A stored procedure, with its parameters and the result sets it returns.
	/// </summary>
	public class CommandSchema : SchemaObjectBase
	{
		private SchemaObjectCollection<ParameterSchema> _parameters;
		private SchemaObjectCollection<CommandResultSchema> _commandResults;

		public CommandSchema(DatabaseSchema database, string owner, string name) : base(database, owner, name)
		{
		}

		public SchemaObjectCollection<ParameterSchema> Parameters
		{
			// The ?? assignment runs the provider query only once. If the query throws, the field
			// stays null and the next read tries again.
			get { return _parameters ?? (_parameters = new SchemaObjectCollection<ParameterSchema>(Database.Provider.GetCommandParameters(Database.ConnectionString, this))); }
		}

		/// <summary>The result sets, named "1", "2", ... in their order.</summary>
		public SchemaObjectCollection<CommandResultSchema> CommandResults
		{
			get { return _commandResults ?? (_commandResults = new SchemaObjectCollection<CommandResultSchema>(Database.Provider.GetCommandResultSchemas(Database.ConnectionString, this))); }
		}

		internal void Load()
		{
			// Reading into a discard forces the parameters to load; result sets are still left for
			// their first read.
			_ = Parameters;
		}
	}

	public class ParameterSchema : SchemaObjectBase
	{
		public ParameterSchema(CommandSchema command, string name, string nativeType, int size, ParameterDirection direction)
			: base(command.Database, command.Owner, name)
		{
			Command = command;
			NativeType = nativeType;
			Size = size;
			Direction = direction;
		}

		public CommandSchema Command { get; private set; }

		public string NativeType { get; private set; }

		public int Size { get; private set; }

		public ParameterDirection Direction { get; private set; }
	}

	public class CommandResultSchema : SchemaObjectBase
	{
		/// <summary>
		/// Starts empty; the provider fills it through Add after constructing the result.
		/// </summary>
		private readonly ColumnSchemaCollection _columns = new ColumnSchemaCollection(new ColumnSchema[0]);

		public CommandResultSchema(CommandSchema command, string name) : base(command.Database, command.Owner, name)
		{
			Command = command;
		}

		public CommandSchema Command { get; private set; }

		/// <summary>"dbo.Task_Select.1".</summary>
		public override string FullName
		{
			// Name is the result's position, so results stay unique under one command.
			get { return Command.FullName + "." + Name; }
		}

		public ColumnSchemaCollection Columns
		{
			get { return _columns; }
		}
	}
}
