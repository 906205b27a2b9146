/*
 * Render command that draws one straight line with a pen between two integer points.
 */
using System.IO;

using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;
using BRARIVIA.Rendering.Tools;

internal sealed class LineCommand : PenCommand
{
	private int _x1, _y1, _x2, _y2;

	public LineCommand(RenderPen pen, int x1, int y1, int x2, int y2) : base(pen)
	{
		_x1 = x1;
		_y1 = y1;
		_x2 = x2;
		_y2 = y2;
	}

	public LineCommand(BinaryReader reader) : base(reader)
	{
	}

	public override void Render(CommandBufferRenderContext context, RenderContext obj)
	{
		obj.DrawLine(pen, _x1, _y1, _x2, _y2);
	}

	public override void Serialize(BinaryWriter writer)
	{
		// Pen data from the base goes first; the four coordinates follow as Int32 in x1, y1, x2,
		// y2 order, and Deserialize must read them in that same order.
		base.Serialize(writer);
		writer.Write(_x1);
		writer.Write(_y1);
		writer.Write(_x2);
		writer.Write(_y2);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		_x1 = reader.ReadInt32();
		_y1 = reader.ReadInt32();
		_x2 = reader.ReadInt32();
		_y2 = reader.ReadInt32();
	}
}
