using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;
using System.IO;

internal sealed class TextHintCommand : RenderItem
{
    RenderTextRenderingHint hint;

    public TextHintCommand(RenderTextRenderingHint hint)
    {
        this.hint=hint;
    }

    public override void Render(CommandBufferRenderContext buffer, RenderContext context)
    {
        context.SetTextRenderingHint(hint);
    }

    /// <summary>
    /// The hint is stored as a single byte, so its enum values must stay within 0 to 255 to survive
    /// a save and load.
    /// </summary>
    public override void __n3695c16b5d1f973dab14fadf(BinaryWriter writer)
    {
        writer.Write((byte)this.hint);
    }
    public override void __nafe5b23683e3942189f722c4(BinaryReader reader)
    {
        // The byte is cast back without checking, so an unknown value is passed on as is.
        this.hint=(RenderTextRenderingHint)reader.ReadByte();
    }
}
