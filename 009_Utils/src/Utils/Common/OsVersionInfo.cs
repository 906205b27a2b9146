namespace Utils.Common
{
	using System;

	/// <summary>
	/// Обертка для получения версии ОС.
	/// </summary>
	public static class OsVersionInfo
	{
		/// <summary>
		/// Получить продукт ОС.
		/// </summary>
		static readonly string name;

		/// <summary>
		/// Получить вторую цифру версии ОС.
		/// </summary>
		static readonly int minorVersion;

		/// <summary>
		/// Получит первую цифру версии ОС.
		/// </summary>
		static readonly int majorVersion;

		/// <summary>
		/// Получить номер сборки ОС.
		/// </summary>
		static readonly int buildVersion;

		/// <summary>
		/// Получить разрядность платформы.
		/// </summary>
		static readonly string platform;

		/// <summary>
		/// Получить сервис пак ОС.
		/// </summary>
		static readonly string servicePack;

		/// <summary>
		/// Получить полное имя ОС.
		/// </summary>
		static readonly string fullName;

		/// <summary>
		/// Values are read once per process; later changes are not reflected.
		/// </summary>
		static OsVersionInfo()
		{
			var os = Environment.OSVersion;

			name = GetName(os);
			majorVersion = os.Version.Major;
			minorVersion = os.Version.Minor;
			buildVersion = os.Version.Build;
			// Reports the OS bitness, not the bitness of the current process.
			platform = Environment.Is64BitOperatingSystem ? "64-Bit" : "32-Bit";
			servicePack = os.ServicePack;

			// Properties are read here, so the fields they wrap must already be assigned above.
			fullName = servicePack.IsNullOrWhiteSpace()
				? $"{Name} {Platform} ({Major}.{Minor}.{Build})"
				: $"{Name} {Platform} Service Pack {ServicePack} ({Major}.{Minor}.{Build})";
		}

		/// <summary>
		/// Получить продукт ОС.
		/// </summary>
		public static string Name => name;

		/// <summary>
		/// Получить вторую цифру версии ОС.
		/// </summary>
		public static int Minor => minorVersion;

		/// <summary>
		/// Получит первую цифру версии ОС.
		/// </summary>
		public static int Major => majorVersion;

		/// <summary>
		/// Получить номер сборки ОС.
		/// </summary>
		public static int Build => buildVersion;

		/// <summary>
		/// Получить разрядность платформы.
		/// </summary>
		public static string Platform => platform;

		/// <summary>
		/// Получить сервис пак ОС.
		/// </summary>
		public static string ServicePack => servicePack;

		/// <summary>
		/// Получить полное имя ОС.
		/// </summary>
		public static string FullName => fullName;

		static string GetName(OperatingSystem os)
		{
			var result = "Unknown";

			// Platforms other than Win32Windows and Win32NT keep the name "Unknown".
			switch (os.Platform)
			{
				case PlatformID.Win32Windows:
					result = ParseWin32Windows(os);
					break;
				case PlatformID.Win32NT:
					result = ParseWin32NT(os);
					break;
			}

			return result;
		}

		// ReSharper disable once InconsistentNaming
		static string ParseWin32Windows(OperatingSystem os)
		{
			var result = "Unknown";
			// On the Win32Windows platform the minor version alone tells the products apart.
			var id = os.Version.Minor;

			switch (id)
			{
				case 0:
					result = "Windows 95";
					break;
				case 10:
					// Revision is an integer, so its string form contains only digits and never
					// equals this value; the result is always "Windows 98".
					if (os.Version.Revision.ToString() == "2222A")
						result = "Windows 98 Second Edition";
					else
						result = "Windows 98";
					break;
				case 90:
					result = "Windows ME";
					break;
			}

			return result;
		}

		// ReSharper disable once InconsistentNaming
		static string ParseWin32NT(OperatingSystem os)
		{
			var result = "Unknown";
			// Unlisted major or minor numbers fall through to "Unknown".
			var id = os.Version.Major;

			switch (id)
			{
				case 3:
					result = "Windows NT 3.51";
					break;
				case 4:
					result = "Windows NT 4.0";
					break;
				case 5:
					switch (os.Version.Minor)
					{
						case 0:
							result = "Windows 2000";
							break;
						case 1:
							result = "Windows XP";
							break;
						case 2:
							result = "Windows Server 2003";
							break;
					}
					break;
				case 6:
					switch (os.Version.Minor)
					{
						case 0:
							result = "Windows Vista";
							break;
						case 1:
							result = "Windows 7";
							break;
						case 2:
							result = "Windows 8";
							break;
						case 3:
							result = "Windows 8.1";
							break;
					}
					break;
				// Every major version 10 maps to this name, whatever the build number.
				case 10:
					result = "Windows 10";
					break;
			}

			return result;
		}
	}
}
