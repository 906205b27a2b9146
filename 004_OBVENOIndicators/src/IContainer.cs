/*
 * Gives a chart area its bounding rectangle; other chart interfaces inherit it.
 */
using System.Drawing;

namespace OBVENO.Indicators
{
	public interface IContainer
	{
		Rectangle Region { get; }
	}
}
