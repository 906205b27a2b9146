/*
 * A recorded command that sets the text rendering hint on a RenderContext. It stores the hint in
 * the binary stream as a single byte.
 */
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

    public TextHintCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext buffer, RenderContext context)
    {
        context.SetTextRenderingHint(hint);
    }

    public override void Serialize(BinaryWriter writer)
    {
        // Only the low byte of the hint is written, so hint values above 255 would not survive a
        // round trip.
        writer.Write((byte)this.hint);
    }
    public override void Deserialize(BinaryReader reader)
    {
        this.hint=(RenderTextRenderingHint)reader.ReadByte();
    }
}
