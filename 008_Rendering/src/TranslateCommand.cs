/*
 * Render command that shifts the context's coordinate origin by an integer offset, stored as two
 * Int32 values.
 */
using System.IO;

using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;

internal sealed class TranslateCommand : RenderItem
{
	private int _offsetX, _offsetY;

	public TranslateCommand(int offsetX, int offsetY)
	{
		_offsetX = offsetX;
		_offsetY = offsetY;
	}

	public TranslateCommand(BinaryReader reader) : base(reader)
	{
	}

	public override void Render(CommandBufferRenderContext owner, RenderContext context)
	{
		context.TranslateTransform(_offsetX, _offsetY);
	}

	public override void Serialize(BinaryWriter writer)
	{
		// X is written before Y, the order Deserialize reads; no base data precedes them, since
		// base.Serialize is not called.
		writer.Write(_offsetX);
		writer.Write(_offsetY);
	}

	public override void Deserialize(BinaryReader reader)
	{
		_offsetX = reader.ReadInt32();
		_offsetY = reader.ReadInt32();
	}
}
