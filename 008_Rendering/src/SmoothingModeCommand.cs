/*
 * Render command that sets the render context's smoothing mode, stored as a single byte.
 */
using System.IO;

using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;

internal sealed class SmoothingModeCommand : RenderItem
{
	private RenderSmoothingModes _mode;

	public SmoothingModeCommand(RenderSmoothingModes mode)
	{
		_mode = mode;
	}

	public SmoothingModeCommand(BinaryReader reader) : base(reader)
	{
	}

	public override void Render(CommandBufferRenderContext owner, RenderContext context)
	{
		context.SetSmoothingMode(_mode);
	}

	public override void Serialize(BinaryWriter writer)
	{
		// One byte is written, so mode values above 255 would be truncated; Deserialize casts the
		// byte back.
		writer.Write((byte)(int)_mode);
	}

	public override void Deserialize(BinaryReader reader)
	{
		_mode = (RenderSmoothingModes)reader.ReadByte();
	}
}
