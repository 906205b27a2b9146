/*
 * Bit flags for when drawing happens; each value is its own bit, so layouts combine with bitwise
 * OR.
 */
using System;

namespace OBVENO.Indicators
{
	[Flags]
	public enum DrawingLayouts
	{
		None = 1,
		Historical = 2,
		LatestBar = 4,
		Final = 8
	}
}
