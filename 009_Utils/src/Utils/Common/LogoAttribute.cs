using System;

namespace Utils.Common
{
	/// <summary>
	/// Представляет атрибут логоса.
	/// </summary>
	public class LogoAttribute : Attribute
	{
		/// <summary>
		/// Путь к логосу.
		/// </summary>
		private readonly string _path;

		/// <summary>
		/// Создает экземпляр класса <see cref="LogoAttribute"/>.
		/// </summary>
		/// <param name="path">Путь к логосу.</param>
		public LogoAttribute(string path)
		{
			// A null path is rejected; an empty path is accepted.
			if (path == null)
				throw new ArgumentNullException(nameof(path));

			_path = path;
		}

		/// <summary>
		/// Путь к логосу.
		/// </summary>
		public string Path
		{
			get { return _path; }
		}
	}
}
