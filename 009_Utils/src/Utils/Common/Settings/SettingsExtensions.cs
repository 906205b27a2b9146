/*
 * Loads a settings object of type T from xml files in a "Settings" folder under the working
 * directory, and writes the defaults out when none existed. The object name is the file name
 * without extension when exactly one command-line argument is given, so "conf/Server.xml" gives
 * "Server"; otherwise fileName is used. The loaded object is logged by name through
 * ReflectionToString.
 */
using System;
using System.IO;

using Utils.Common.Logging;

namespace Utils.Common.Settings
{
	public static class SettingsExtensions
	{
		public static T LoadSettings<T>(this ILoggerSource logger, string[] args, string name, string fileName = "Settings")
			where T : class, new()
		{
			if (logger == null)
			{
				throw new ArgumentNullException("logger");
			}

			if (args == null)
			{
				throw new ArgumentNullException("args");
			}

			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			string objectId = args.Length == 1 ? Path.GetFileNameWithoutExtension(args[0]) : fileName;

			var settingsGroup = new SettingsGroup(new FileSettingsStorage("Settings", "xml"));
			bool newlyCreated = false;
			var settings = settingsGroup.Load<T>(objectId, () =>
			{
				// Records that the group called the factory, meaning it supplied new defaults
				// instead of a stored object.
				newlyCreated = true;
				return new T();
			});

			if (newlyCreated)
			{
				// Writes the new defaults at once so that the file exists for editing before the
				// next run.
				settingsGroup.Save(objectId, settings);
			}

			Utils.Common.Logging.LoggerHelper.LogInfo(logger, "Loaded {0}: {1}", name, settings.ReflectionToString());
			return settings;
		}
	}
}
