/*
 * Render command that outlines one rectangle with a pen, storing the rectangle as four raw Int32
 * values after the pen data.
 */
using System.Drawing;
using System.IO;

using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;
using BRARIVIA.Rendering.Tools;

internal sealed class RectangleOutlineCommand : PenCommand
{
	private Rectangle _rt;

	public RectangleOutlineCommand(RenderPen pen, Rectangle rt) : base(pen)
	{
		_rt = rt;
	}

	public RectangleOutlineCommand(BinaryReader reader) : base(reader)
	{
	}

	public override void Render(CommandBufferRenderContext context, RenderContext obj)
	{
		obj.DrawRectangle(pen, _rt);
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// Order is X, Y, Width, Height, matching the Rectangle constructor in Deserialize, whose
		// arguments C# evaluates left to right.
		writer.Write(_rt.X);
		writer.Write(_rt.Y);
		writer.Write(_rt.Width);
		writer.Write(_rt.Height);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		_rt = new Rectangle(
			reader.ReadInt32(),
			reader.ReadInt32(),
			reader.ReadInt32(),
			reader.ReadInt32()
		);
	}
}
