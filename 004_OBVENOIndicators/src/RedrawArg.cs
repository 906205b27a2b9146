/*
 * Carries the rectangle of the chart that needs redrawing; the region can be replaced after
 * construction.
 */
using System.Drawing;

namespace OBVENO.Indicators
{
	public class RedrawArg
	{
		private Rectangle _redrawRegion;

		public RedrawArg(Rectangle redrawRegion)
		{
			RedrawRegion = redrawRegion;
		}

		public Rectangle RedrawRegion
		{
			get => _redrawRegion;
			set => _redrawRegion = value;
		}
	}
}
