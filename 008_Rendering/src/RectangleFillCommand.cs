/*
 * Render command that fills one rectangle with a solid color, serialized as the color followed by
 * the rectangle.
 */
using System.IO;
using System.Drawing;

using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;

internal sealed class RectangleFillCommand : ColoredCommand
{
	private Rectangle _rt;

	public RectangleFillCommand(Color color, Rectangle rt) : base(color)
	{
		_rt = rt;
	}

	public RectangleFillCommand(BinaryReader reader) : base(reader)
	{
	}

	public override void Render(CommandBufferRenderContext owner, RenderContext context)
	{
		context.FillRectangle(color, _rt);
	}

	public override void Serialize(BinaryWriter writer)
	{
		// Color first, then rectangle; Deserialize reads in the same order, so swapping either
		// breaks stored buffers.
		base.Serialize(writer);
		WriteRectangle(writer, _rt);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		_rt = ReadRectangle(reader);
	}
}
