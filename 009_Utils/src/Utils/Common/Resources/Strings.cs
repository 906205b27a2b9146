using System.Globalization;
using System.Resources;

namespace Utils.Common.Resources
{
	/// <summary>
	/// Texts read from Strings.resx.
	/// </summary>
	internal static class Strings
	{
		public static ResourceManager ResourceManager { get; } = new ResourceManager("Utils.Common.Resources.Strings", typeof(Strings).Assembly);

		public static CultureInfo Culture { get; set; }

		public static string ThisIsMeNotXXX => ResourceManager.GetString(nameof(ThisIsMeNotXXX), Culture);
		public static string applicationversion_ => ResourceManager.GetString(nameof(applicationversion_), Culture);
		public static string SystemInformationLoggingErrorOccurred => ResourceManager.GetString(nameof(SystemInformationLoggingErrorOccurred), Culture);
		public static string Select_Win32_Processor => ResourceManager.GetString(nameof(Select_Win32_Processor), Culture);
		public static string StringOfWin32_ProcessorInfo => ResourceManager.GetString(nameof(StringOfWin32_ProcessorInfo), Culture);
		public static string CPUInformationXXX => ResourceManager.GetString(nameof(CPUInformationXXX), Culture);
		public static string _1XX => ResourceManager.GetString(nameof(_1XX), Culture);
		public static string _2XX => ResourceManager.GetString(nameof(_2XX), Culture);
		public static string _3XX => ResourceManager.GetString(nameof(_3XX), Culture);
		public static string _6XX => ResourceManager.GetString(nameof(_6XX), Culture);
		public static string _7XX => ResourceManager.GetString(nameof(_7XX), Culture);
		public static string _8XX => ResourceManager.GetString(nameof(_8XX), Culture);
		public static string _9XX => ResourceManager.GetString(nameof(_9XX), Culture);
		public static string _10XX => ResourceManager.GetString(nameof(_10XX), Culture);
		public static string _12XX => ResourceManager.GetString(nameof(_12XX), Culture);
		public static string _13XX => ResourceManager.GetString(nameof(_13XX), Culture);
		public static string _4XX => ResourceManager.GetString(nameof(_4XX), Culture);
		public static string _64XX => ResourceManager.GetString(nameof(_64XX), Culture);
		public static string _65XX => ResourceManager.GetString(nameof(_65XX), Culture);
		public static string _66XX => ResourceManager.GetString(nameof(_66XX), Culture);
		public static string _67XX => ResourceManager.GetString(nameof(_67XX), Culture);
		public static string _68XX => ResourceManager.GetString(nameof(_68XX), Culture);
		public static string Win32_Processor_Caption => ResourceManager.GetString(nameof(Win32_Processor_Caption), Culture);
		public static string Win32_Processor_Name => ResourceManager.GetString(nameof(Win32_Processor_Name), Culture);
		public static string Win32_Processor_Description => ResourceManager.GetString(nameof(Win32_Processor_Description), Culture);
		public static string Win32_Processor_ProcessorId => ResourceManager.GetString(nameof(Win32_Processor_ProcessorId), Culture);
		public static string Win32_Processor_ProcessorType => ResourceManager.GetString(nameof(Win32_Processor_ProcessorType), Culture);
		public static string Win32_Processor_Status => ResourceManager.GetString(nameof(Win32_Processor_Status), Culture);
		public static string Win32_Processor_UniqueId => ResourceManager.GetString(nameof(Win32_Processor_UniqueId), Culture);
		public static string Win32_Processor_MachineType => ResourceManager.GetString(nameof(Win32_Processor_MachineType), Culture);
		public static string Win32_Processor_Manufacturer => ResourceManager.GetString(nameof(Win32_Processor_Manufacturer), Culture);
		public static string Win32_Processor_OtherFamily => ResourceManager.GetString(nameof(Win32_Processor_OtherFamily), Culture);
		public static string Win32_Processor_Family => ResourceManager.GetString(nameof(Win32_Processor_Family), Culture);
		public static string Win32_Processor_LoadPercentage => ResourceManager.GetString(nameof(Win32_Processor_LoadPercentage), Culture);
		public static string Win32_Processor_CurrentClockSpeed => ResourceManager.GetString(nameof(Win32_Processor_CurrentClockSpeed), Culture);
		public static string Win32_Processor_MaxClockSpeed => ResourceManager.GetString(nameof(Win32_Processor_MaxClockSpeed), Culture);
		public static string Win32_Processor_ExtClock => ResourceManager.GetString(nameof(Win32_Processor_ExtClock), Culture);
		public static string Win32_Processor_L2CacheSize => ResourceManager.GetString(nameof(Win32_Processor_L2CacheSize), Culture);
		public static string StringOfWin32_PhysicalMemoryInfo => ResourceManager.GetString(nameof(StringOfWin32_PhysicalMemoryInfo), Culture);
		public static string RAMInformationXXX => ResourceManager.GetString(nameof(RAMInformationXXX), Culture);
		public static string _74XX => ResourceManager.GetString(nameof(_74XX), Culture);
		public static string _75XX => ResourceManager.GetString(nameof(_75XX), Culture);
		public static string Win32_PhysicalMemory_DeviceLocator => ResourceManager.GetString(nameof(Win32_PhysicalMemory_DeviceLocator), Culture);
		public static string Win32_PhysicalMemory_MemoryType => ResourceManager.GetString(nameof(Win32_PhysicalMemory_MemoryType), Culture);
		public static string StringOfWin32_DiskDrive => ResourceManager.GetString(nameof(StringOfWin32_DiskDrive), Culture);
		public static string DiskInformationXXX => ResourceManager.GetString(nameof(DiskInformationXXX), Culture);
		public static string _80XX => ResourceManager.GetString(nameof(_80XX), Culture);
		public static string DriveLetter => ResourceManager.GetString(nameof(DriveLetter), Culture);
		public static string DiskSize => ResourceManager.GetString(nameof(DiskSize), Culture);
		public static string DiskModel => ResourceManager.GetString(nameof(DiskModel), Culture);
		public static string WHERE_PhysicalAdapter_Equal_True => ResourceManager.GetString(nameof(WHERE_PhysicalAdapter_Equal_True), Culture);
		public static string HardwareInformationXXX => ResourceManager.GetString(nameof(HardwareInformationXXX), Culture);
		public static string _77XX => ResourceManager.GetString(nameof(_77XX), Culture);
		public static string _78XX => ResourceManager.GetString(nameof(_78XX), Culture);
		public static string _79XX => ResourceManager.GetString(nameof(_79XX), Culture);
		public static string NetConnectionID => ResourceManager.GetString(nameof(NetConnectionID), Culture);
		public static string NetworkAdapter_AdapterType => ResourceManager.GetString(nameof(NetworkAdapter_AdapterType), Culture);
		public static string NetworkAdapter_MACAddress => ResourceManager.GetString(nameof(NetworkAdapter_MACAddress), Culture);
		public static string StringOfWin32_DisplayConfigurationInfo => ResourceManager.GetString(nameof(StringOfWin32_DisplayConfigurationInfo), Culture);
		public static string MonitorInformationXXX => ResourceManager.GetString(nameof(MonitorInformationXXX), Culture);
		public static string DriverVersion_Manufacturer_BitsPerPixel_DeviceName_Discriminating => ResourceManager.GetString(nameof(DriverVersion_Manufacturer_BitsPerPixel_DeviceName_Discriminating), Culture);
		public static string DriverVersion => ResourceManager.GetString(nameof(DriverVersion), Culture);
		public static string ManufacturerDiscriminating => ResourceManager.GetString(nameof(ManufacturerDiscriminating), Culture);
		public static string BitsPerPixel => ResourceManager.GetString(nameof(BitsPerPixel), Culture);
		public static string DeviceNameHorizontalResolutionVerticalResolution => ResourceManager.GetString(nameof(DeviceNameHorizontalResolutionVerticalResolution), Culture);
		public static string MemorySize => ResourceManager.GetString(nameof(MemorySize), Culture);
		public static string DisplayInformationXXX => ResourceManager.GetString(nameof(DisplayInformationXXX), Culture);
		public static string DpiX => ResourceManager.GetString(nameof(DpiX), Culture);
		public static string DpiY => ResourceManager.GetString(nameof(DpiY), Culture);
		public static string VisibleClipBounds => ResourceManager.GetString(nameof(VisibleClipBounds), Culture);
		public static string ScreenXXX => ResourceManager.GetString(nameof(ScreenXXX), Culture);
		public static string Primary => ResourceManager.GetString(nameof(Primary), Culture);
		public static string DeviceName => ResourceManager.GetString(nameof(DeviceName), Culture);
		public static string WorkingArea => ResourceManager.GetString(nameof(WorkingArea), Culture);
		public static string Bounds => ResourceManager.GetString(nameof(Bounds), Culture);
		public static string Space_0 => ResourceManager.GetString(nameof(Space_0), Culture);
		public static string format => ResourceManager.GetString(nameof(format), Culture);
		public static string message => ResourceManager.GetString(nameof(message), Culture);
		public static string sender => ResourceManager.GetString(nameof(sender), Culture);
		public static string c => ResourceManager.GetString(nameof(c), Culture);
		public static string _0_1 => ResourceManager.GetString(nameof(_0_1), Culture);
	}
}
