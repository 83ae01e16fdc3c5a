using System;
using System.Collections.Generic;
using System.Data.Common;

namespace SchemaExplorer
{
	/// <summary>
	/// Runs a catalog query for the providers.
	/// </summary>
	internal static class Query
	{
		/// <summary>The rows of sql (DBNull as null), run with its parameters given as name, value, name, value, ...</summary>
		public static List<object[]> Rows(DbConnection connection, string sql, params object[] parameters)
		{
			using (connection)
			using (DbCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;
				for (int i = 0; i < parameters.Length; i += 2)
				{
					DbParameter parameter = command.CreateParameter();
					parameter.ParameterName = (string)parameters[i];
					parameter.Value = parameters[i + 1];
					command.Parameters.Add(parameter);
				}
				connection.Open();

				List<object[]> rows = new List<object[]>();
				using (DbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						reader.GetValues(row);
						rows.Add(Array.ConvertAll(row, value => value is DBNull ? null : value));
					}
				}
				return rows;
			}
		}
	}
}
