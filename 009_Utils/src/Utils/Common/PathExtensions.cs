namespace Utils.Common
{
	using System;
	using System.IO;

	/// <summary>
	/// Путь файла в файловой системе.
	/// </summary>
	public static class PathExtensions
	{
		/// <summary>
		/// Перевести путь в полный путь.
		/// </summary>
		/// <param name="path">Путь.</param>
		/// <returns>Полный путь.</returns>
		public static string ToFullPath(this string path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));

			// Relative paths resolve against the current working directory.
			return Path.GetFullPath(path);
		}

		/// <summary>
		/// Создать директорию, если не существует.
		/// </summary>
		/// <param name="path">Путь.</param>
		/// <returns>Полный путь.</returns>
		public static string CreateIfNotExists(this string path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));

			// The full path is returned, so callers receive an absolute path even for relative
			// input.
			path = path.ToFullPath();

			// CreateDirectory also creates missing parent folders.
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			return path;
		}
	}
}
