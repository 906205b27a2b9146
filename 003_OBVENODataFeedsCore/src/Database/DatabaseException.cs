namespace OBVENO.DataFeedsCore.Database
{
	using System;

	/// <summary>
	/// Ошибка работы с базой данных; исходное исключение лежит в InnerException.
	/// </summary>
	public class DatabaseException : Exception
	{
		public DatabaseException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
