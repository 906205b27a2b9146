/*
 * Render command that fills a histogram from a point list in one color, serialized as color then
 * points.
 */
using System.IO;
using System.Drawing;

using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;

internal sealed class HistogramFill : ColoredCommand
{
	private Point[] _points;

	public HistogramFill(Color color, Point[] points) : base(color)
	{
		// Copies the array so the caller's later edits don't change the recorded command; null
		// stays null.
		_points = points?.Clone() as Point[];
	}

	public HistogramFill(BinaryReader reader) : base(reader)
	{
	}

	public override void Render(CommandBufferRenderContext owner, RenderContext context)
	{
		context.FillHistogram(color, _points);
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		WritePoints(writer, _points);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		_points = ReadPoints(reader);
	}
}
