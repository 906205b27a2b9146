/*
 * Exposes the texts of the embedded Utils.Common.Resources.Strings resource as static properties,
 * one per entry. Each property passes its own name through nameof to ResourceManager.GetString
 * with the shared Culture, so key and property name must stay identical and every access performs
 * a fresh lookup. An absent key yields null, while a missing resource set throws
 * MissingManifestResourceException at the first lookup.
 */
using System.Globalization;
using System.Resources;

namespace Utils.Common.Resources
{
	/// <summary>
	/// Texts read from Strings.resx.
	/// </summary>
	internal static class Strings
	{
		/// <summary>
		/// The base name must equal the embedded resource's manifest name, namespace included,
		/// unlike R and LocalizeResources, whose names sit in Utils.Common.
		/// </summary>
		public static ResourceManager ResourceManager { get; } = new ResourceManager("Utils.Common.Resources.Strings", typeof(Strings).Assembly);

		/// <summary>
		/// Shared by every property; null means lookups follow CultureInfo.CurrentUICulture of the
		/// calling thread.
		/// </summary>
		public static CultureInfo Culture { get; set; }

		public static string SystemInformationBanner => ResourceManager.GetString(nameof(SystemInformationBanner), Culture);
		/// <summary>
		/// Lookups are case-sensitive because IgnoreCase is left false, so this lower-case name
		/// must match its resource key exactly.
		/// </summary>
		public static string applicationversion_ => ResourceManager.GetString(nameof(applicationversion_), Culture);
		public static string SystemInformationLoggingErrorOccurred => ResourceManager.GetString(nameof(SystemInformationLoggingErrorOccurred), Culture);
		public static string WmiScope => ResourceManager.GetString(nameof(WmiScope), Culture);
		public static string SelectProcessors => ResourceManager.GetString(nameof(SelectProcessors), Culture);
		public static string CpuInformation => ResourceManager.GetString(nameof(CpuInformation), Culture);
		public static string CaptionFormat => ResourceManager.GetString(nameof(CaptionFormat), Culture);
		public static string NameFormat => ResourceManager.GetString(nameof(NameFormat), Culture);
		public static string DescriptionFormat => ResourceManager.GetString(nameof(DescriptionFormat), Culture);
		public static string ProcessorIdFormat => ResourceManager.GetString(nameof(ProcessorIdFormat), Culture);
		public static string ProcessorTypeFormat => ResourceManager.GetString(nameof(ProcessorTypeFormat), Culture);
		public static string StatusFormat => ResourceManager.GetString(nameof(StatusFormat), Culture);
		public static string UniqueIdFormat => ResourceManager.GetString(nameof(UniqueIdFormat), Culture);
		public static string DeviceIdFormat => ResourceManager.GetString(nameof(DeviceIdFormat), Culture);
		public static string ManufacturerFormat => ResourceManager.GetString(nameof(ManufacturerFormat), Culture);
		public static string OtherFamilyDescriptionFormat => ResourceManager.GetString(nameof(OtherFamilyDescriptionFormat), Culture);
		public static string FamilyFormat => ResourceManager.GetString(nameof(FamilyFormat), Culture);
		public static string LoadPercentageFormat => ResourceManager.GetString(nameof(LoadPercentageFormat), Culture);
		public static string CurrentClockSpeedFormat => ResourceManager.GetString(nameof(CurrentClockSpeedFormat), Culture);
		public static string MaxClockSpeedFormat => ResourceManager.GetString(nameof(MaxClockSpeedFormat), Culture);
		public static string ExtClockFormat => ResourceManager.GetString(nameof(ExtClockFormat), Culture);
		public static string L2CacheSizeFormat => ResourceManager.GetString(nameof(L2CacheSizeFormat), Culture);
		public static string Win32_Processor_Caption => ResourceManager.GetString(nameof(Win32_Processor_Caption), Culture);
		public static string Win32_Processor_Name => ResourceManager.GetString(nameof(Win32_Processor_Name), Culture);
		public static string Win32_Processor_Description => ResourceManager.GetString(nameof(Win32_Processor_Description), Culture);
		public static string Win32_Processor_ProcessorId => ResourceManager.GetString(nameof(Win32_Processor_ProcessorId), Culture);
		public static string Win32_Processor_ProcessorType => ResourceManager.GetString(nameof(Win32_Processor_ProcessorType), Culture);
		public static string Win32_Processor_Status => ResourceManager.GetString(nameof(Win32_Processor_Status), Culture);
		public static string Win32_Processor_UniqueId => ResourceManager.GetString(nameof(Win32_Processor_UniqueId), Culture);
		/// <summary>
		/// Reads its own key, distinct from DeviceIdFormat; the two are separate entries.
		/// </summary>
		public static string DeviceId => ResourceManager.GetString(nameof(DeviceId), Culture);
		public static string Win32_Processor_Manufacturer => ResourceManager.GetString(nameof(Win32_Processor_Manufacturer), Culture);
		public static string Win32_Processor_OtherFamily => ResourceManager.GetString(nameof(Win32_Processor_OtherFamily), Culture);
		public static string Win32_Processor_Family => ResourceManager.GetString(nameof(Win32_Processor_Family), Culture);
		public static string Win32_Processor_LoadPercentage => ResourceManager.GetString(nameof(Win32_Processor_LoadPercentage), Culture);
		public static string Win32_Processor_CurrentClockSpeed => ResourceManager.GetString(nameof(Win32_Processor_CurrentClockSpeed), Culture);
		public static string Win32_Processor_MaxClockSpeed => ResourceManager.GetString(nameof(Win32_Processor_MaxClockSpeed), Culture);
		public static string Win32_Processor_ExtClock => ResourceManager.GetString(nameof(Win32_Processor_ExtClock), Culture);
		public static string Win32_Processor_L2CacheSize => ResourceManager.GetString(nameof(Win32_Processor_L2CacheSize), Culture);
		public static string SelectPhysicalMemory => ResourceManager.GetString(nameof(SelectPhysicalMemory), Culture);
		public static string RamInformation => ResourceManager.GetString(nameof(RamInformation), Culture);
		public static string DeviceLocatorFormat => ResourceManager.GetString(nameof(DeviceLocatorFormat), Culture);
		public static string MemoryTypeFormat => ResourceManager.GetString(nameof(MemoryTypeFormat), Culture);
		public static string Win32_PhysicalMemory_DeviceLocator => ResourceManager.GetString(nameof(Win32_PhysicalMemory_DeviceLocator), Culture);
		public static string Win32_PhysicalMemory_MemoryType => ResourceManager.GetString(nameof(Win32_PhysicalMemory_MemoryType), Culture);
		public static string SelectDiskDrives => ResourceManager.GetString(nameof(SelectDiskDrives), Culture);
		public static string DiskInformation => ResourceManager.GetString(nameof(DiskInformation), Culture);
		public static string DiskLineFormat => ResourceManager.GetString(nameof(DiskLineFormat), Culture);
		public static string DriveLetter => ResourceManager.GetString(nameof(DriveLetter), Culture);
		public static string DiskSize => ResourceManager.GetString(nameof(DiskSize), Culture);
		public static string DiskModel => ResourceManager.GetString(nameof(DiskModel), Culture);
		public static string SelectPhysicalNetworkAdapters => ResourceManager.GetString(nameof(SelectPhysicalNetworkAdapters), Culture);
		public static string NetworkAdapterInformation => ResourceManager.GetString(nameof(NetworkAdapterInformation), Culture);
		public static string NetConnectionIdFormat => ResourceManager.GetString(nameof(NetConnectionIdFormat), Culture);
		public static string AdapterTypeFormat => ResourceManager.GetString(nameof(AdapterTypeFormat), Culture);
		public static string MacAddressFormat => ResourceManager.GetString(nameof(MacAddressFormat), Culture);
		public static string NetConnectionID => ResourceManager.GetString(nameof(NetConnectionID), Culture);
		public static string NetworkAdapter_AdapterType => ResourceManager.GetString(nameof(NetworkAdapter_AdapterType), Culture);
		public static string NetworkAdapter_MACAddress => ResourceManager.GetString(nameof(NetworkAdapter_MACAddress), Culture);
		public static string SelectVideoControllers => ResourceManager.GetString(nameof(SelectVideoControllers), Culture);
		public static string GraphicsInformation => ResourceManager.GetString(nameof(GraphicsInformation), Culture);
		public static string GraphicsLineFormat => ResourceManager.GetString(nameof(GraphicsLineFormat), Culture);
		public static string DriverVersion => ResourceManager.GetString(nameof(DriverVersion), Culture);
		public static string AdapterCompatibility => ResourceManager.GetString(nameof(AdapterCompatibility), Culture);
		public static string BitsPerPixel => ResourceManager.GetString(nameof(BitsPerPixel), Culture);
		public static string VideoModeDescription => ResourceManager.GetString(nameof(VideoModeDescription), Culture);
		public static string MemorySize => ResourceManager.GetString(nameof(MemorySize), Culture);
		public static string DisplayInformation => ResourceManager.GetString(nameof(DisplayInformation), Culture);
		public static string DpiX => ResourceManager.GetString(nameof(DpiX), Culture);
		public static string DpiY => ResourceManager.GetString(nameof(DpiY), Culture);
		public static string VisibleClipBounds => ResourceManager.GetString(nameof(VisibleClipBounds), Culture);
		public static string ScreenFormat => ResourceManager.GetString(nameof(ScreenFormat), Culture);
		public static string Primary => ResourceManager.GetString(nameof(Primary), Culture);
		public static string DeviceName => ResourceManager.GetString(nameof(DeviceName), Culture);
		public static string WorkingArea => ResourceManager.GetString(nameof(WorkingArea), Culture);
		public static string Bounds => ResourceManager.GetString(nameof(Bounds), Culture);
		public static string Space_0 => ResourceManager.GetString(nameof(Space_0), Culture);
		/// <summary>
		/// These lower-case names, like applicationversion_, are the exact keys read, so they
		/// cannot be recased to match the other properties.
		/// </summary>
		public static string format => ResourceManager.GetString(nameof(format), Culture);
		public static string message => ResourceManager.GetString(nameof(message), Culture);
		public static string sender => ResourceManager.GetString(nameof(sender), Culture);
		public static string SourceParameterName => ResourceManager.GetString(nameof(SourceParameterName), Culture);
		public static string LoggerNameFormat => ResourceManager.GetString(nameof(LoggerNameFormat), Culture);
	}
}
