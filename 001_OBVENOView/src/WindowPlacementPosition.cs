using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace OBVENO.View
{
	/// <summary>
	/// Marks the window-specific extras a StyledWindow saves with its layout (SaveSettings/LoadSettings).
	/// </summary>
	public interface IStyledWindowSettings
	{
	}

	/// <summary>
	/// A saved Win32 window placement, applied by StyledWindow when its handle is created.
	/// </summary>
	[DataContract]
	public class WindowPlacementPosition
	{
		[DataMember]
		public WINDOWPLACEMENT Placement { get; set; }
	}

	/// <summary>
	/// The user32 WINDOWPLACEMENT structure.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPLACEMENT
	{
		public int length;
		public int flags;
		public int showCmd;
		public POINT minPosition;
		public POINT maxPosition;
		public RECT normalPosition;
	}

	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int X;
		public int Y;
	}

	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}
}
