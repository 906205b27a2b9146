/*
 * A recorded command that sets the render context's interpolation mode for the drawing that
 * follows it on replay. The mode is stored as a single byte.
 */
using System.IO;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;

internal sealed class InterpolationSetting : RenderItem
{
    private RenderInterpolationModes mode;

    public InterpolationSetting(RenderInterpolationModes mode)
    {
        this.mode = mode;
    }

    public InterpolationSetting(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext bufferContext, RenderContext context)
    {
        context.SetInterpolationMode(mode);
    }

    public override void Serialize(BinaryWriter writer)
    {
        writer.Write((byte)mode);
    }

    public override void Deserialize(BinaryReader reader)
    {
        // Any byte read is cast straight to the enum, with no range check.
        mode = (RenderInterpolationModes)reader.ReadByte();
    }
}
