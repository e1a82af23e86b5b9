using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The game data file, opened with Mono.Data.Sqlite. The file lives in persistentDataPath and is
/// copied there from streamingAssetsPath when it is missing.
/// </summary>
public class SqliteDatabase
{
	private string path;

	public SqliteDatabase(string dbName)
	{
		path = Path.Combine(Application.persistentDataPath, dbName);

		// 無ければStreamingAssetsからコピーする
		if (!File.Exists(path))
		{
			File.Copy(Path.Combine(Application.streamingAssetsPath, dbName), path);
		}
	}

	/// <summary>
	/// Runs one statement and returns its rows. Integers come back as int, reals as double, text as
	/// string and NULL as null. A failing statement throws SqliteException with SQLite's message.
	/// </summary>
	public DataTable ExecuteQuery(string query)
	{
		DataTable table = new DataTable();
		try
		{
			using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + path))
			{
				connection.Open();
				using (var command = connection.CreateCommand())
				{
					command.CommandText = query;
					using (var reader = command.ExecuteReader())
					{
						for (int i = 0; i < reader.FieldCount; i++)
						{
							table.Columns.Add(reader.GetName(i));
						}
						while (reader.Read())
						{
							object[] values = new object[reader.FieldCount];
							for (int i = 0; i < reader.FieldCount; i++)
							{
								values[i] = toValue(reader.GetValue(i));
							}
							table.AddRow(values);
						}
					}
				}
			}
		}
		catch (Mono.Data.Sqlite.SqliteException e)
		{
			// Mono puts a general line such as "SQLite error" before SQLite's own message.
			string message = e.Message;
			int lineEnd = message.IndexOf('\n');
			if (lineEnd >= 0)
			{
				message = message.Substring(lineEnd + 1);
			}
			throw new SqliteException(message);
		}
		return table;
	}

	// 呼び出し側は(int)でunboxするため整数はintにそろえる
	// (an integer outside int's range stays a long)
	private static object toValue(object value)
	{
		if (value == null || value is DBNull)
		{
			return null;
		}
		if (value is long || value is int || value is short || value is byte || value is sbyte
			|| value is ushort || value is uint || value is bool)
		{
			long number = Convert.ToInt64(value);
			if (int.MinValue <= number && number <= int.MaxValue)
			{
				return (int)number;
			}
			return number;
		}
		if (value is double || value is float || value is decimal)
		{
			return Convert.ToDouble(value);
		}
		return value;
	}
}
