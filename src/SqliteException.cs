using System;

/// <summary>
/// Custom exception
/// </summary>
public class SqliteException : Exception
{
	/// <summary>
	/// Carries only a message, with no inner exception.
	/// </summary>
	public SqliteException(string message) : base(message)
	{
	}
}
