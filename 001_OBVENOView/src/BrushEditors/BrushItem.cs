/*
 * A plain name and brush pair with no change notification; both properties store values unchanged.
 */
namespace OBVENO.View.BrushEditors
{
	using System.Windows.Media;

	public class BrushItem
	{
		private string _name;
		private Brush _brush;

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public Brush Brush
		{
			get
			{
				return _brush;
			}
			set
			{
				_brush = value;
			}
		}
	}
}
