using System;

/// <summary>
/// DatabaseHelper 실행 오류
/// </summary>
public sealed class DataAccessException : Exception
{
	public DataAccessException(string message)
		: base(message)
	{
	}

	public DataAccessException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
