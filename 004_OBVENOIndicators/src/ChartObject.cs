/*
 * Base for chart objects that take mouse, wheel and keyboard input. Every input handler here
 * returns false and does nothing, and GetCursor returns the default cursor. Subclasses override
 * only the handlers and cursor they need.
 */
using System.Runtime.Serialization;
using System.Windows.Input;
using BRARIVIA.Rendering.Control;

namespace OBVENO.Indicators
{
	[DataContract]
	public class ChartObject
	{
		public virtual bool ProcessMouseClick(RenderControlMouseEventArgs e)
		{
			return false;
		}

		public virtual bool ProcessMouseWheel(int delta)
		{
			return false;
		}

		public virtual bool ProcessMouseDown(RenderControlMouseEventArgs e)
		{
			return false;
		}

		public virtual bool ProcessMouseUp(RenderControlMouseEventArgs e)
		{
			return false;
		}

		public virtual bool ProcessMouseMove(RenderControlMouseEventArgs e)
		{
			return false;
		}

		public virtual bool ProcessMouseDoubleClick(RenderControlMouseEventArgs e)
		{
			return false;
		}

		public virtual BRARIVIA.Rendering.StdCursor GetCursor(RenderControlMouseEventArgs e)
		{
			return BRARIVIA.Rendering.StdCursor.Default;
		}

		public virtual bool ProcessKeyDown(KeyEventArgs e)
		{
			return false;
		}

		public virtual bool ProcessKeyUp(KeyEventArgs e)
		{
			return false;
		}
	}
}
