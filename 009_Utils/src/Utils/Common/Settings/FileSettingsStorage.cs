/*
 * Stores named byte blobs as files in one directory, each file named name plus "." plus
 * DefaultExtension. The constructor resolves the path to an absolute one and creates the directory
 * if it is missing. Sub-storages are child directories handled by new instances, and Load, Save,
 * Exists and Delete all resolve names through GetFullFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utils.Common.Settings
{
	public class FileSettingsStorage : ISettingsStorage
	{
		#region Constructor

		public FileSettingsStorage(string path, string defaultExtension = "txt")
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}

			if (defaultExtension == null)
			{
				throw new ArgumentNullException("defaultExtension");
			}

			// A relative path is resolved against the current working directory once, so later
			// changes of that directory do not move the storage.
			_settingsPath = Path.GetFullPath(path);
			DefaultExtension = defaultExtension;

			if (!Directory.Exists(SettingsPath))
			{
				Directory.CreateDirectory(SettingsPath);
			}
		}

		#endregion

		#region Methods

		public IEnumerable<string> GetNames()
		{
			// Only files with the current extension are listed, without the extension: with "xml",
			// "Main.xml" gives "Main".
			return Directory.GetFiles(SettingsPath, "*." + DefaultExtension).Select(p => Path.GetFileNameWithoutExtension(p)).ToArray();
		}

		public ISettingsStorage GetSubStorage(string name)
		{
			return GetSubStorage(name, DefaultExtension);
		}

		public ISettingsStorage GetSubStorage(string name, string extension)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			if (extension == null)
			{
				throw new ArgumentNullException("extension");
			}

			// Creating the child instance also creates the child directory immediately, even if
			// nothing is saved there.
			return new FileSettingsStorage(Path.Combine(SettingsPath, name), extension);
		}

		public bool Exists(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			return File.Exists(GetFullFileName(name));
		}

		public void Save(string name, byte[] data)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			// An existing file is overwritten completely.
			File.WriteAllBytes(GetFullFileName(name), data);
		}

		public byte[] Load(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			// A name with no file makes File.ReadAllBytes throw; call Exists first to avoid that.
			return File.ReadAllBytes(GetFullFileName(name));
		}

		public void Delete(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			string path = GetFullFileName(name);
			// Deleting a missing name does nothing.
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		#endregion

		#region Private

		private string GetFullFileName(string name)
		{
			// Built from the current DefaultExtension: name "Main" with "xml" gives
			// "<SettingsPath>/Main.xml". Changing the extension later redirects every lookup.
			string fullName = name + "." + DefaultExtension;
			return Path.Combine(SettingsPath, fullName);
		}

		#endregion

		#region Properties

		public string SettingsPath
		{
			get { return _settingsPath; }
		}

		private readonly string _settingsPath;

		public string DefaultExtension
		{
			get { return _defaultExtension; }
			set { _defaultExtension = value; }
		}

		private string _defaultExtension;

		#endregion
	}
}
