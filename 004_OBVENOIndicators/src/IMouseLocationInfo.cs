/*
 * Reports the price and bar under the mouse, its last point, and a settable leave flag.
 */
using System.Drawing;

namespace OBVENO.Indicators
{
	public interface IMouseLocationInfo
	{
		decimal PriceBelowMouse { get; }

		int BarBelowMouse { get; }

		Point LastPosition { get; }

		bool IsMouseLeave { get; set; }
	}
}
