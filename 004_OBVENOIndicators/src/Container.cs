/*
 * Holds a rectangle region that callers replace through SetRegion and read through Region.
 */
using System.Drawing;

namespace OBVENO.Indicators
{
	public class Container : IContainer
	{
		private Rectangle _region;

		public Rectangle Region => _region;

		private void UpdateRegion(Rectangle region)
		{
			_region = region;
		}

		public void SetRegion(Rectangle region)
		{
			UpdateRegion(region);
		}
	}
}
