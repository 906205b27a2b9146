namespace BRARIVIA.Core
{
	using System.Security;

	using global::BRARIVIA.Attributes;

	/// <summary>
	/// Настройки управляемого системой действия для провайдера данных.
	/// </summary>
	public interface IConnectorSettingsAction
	{
		/// <summary>
		/// The title for user friendly information filed.
		/// </summary>
		string Title { get; }

		/// <summary>
		/// Выполнить действие.
		/// </summary>
		/// <returns></returns>
		bool Do(out string result);
	}

	/// <summary>
	/// Интерфейс для настроек провайдера данных, с указанием логина и пароля.
	/// </summary>
	public interface ILoginPasswordConnectorSettings : IConnectorSettings
	{
		#region Properties

		/// <summary>
		/// Login
		/// </summary>
		string Login { get; set; }

		/// <summary>
		/// Password
		/// </summary>
		SecureString Password { get; set; }

		#endregion
	}
}
