using System.Drawing;
using System.IO;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;
using BRARIVIA.Rendering.Tools;

/// <summary>
/// Outlined ellipse command; the pen data comes before the bounds in the stream.
/// </summary>
internal sealed class PenEllipse : PenCommand
{
    private Rectangle bounds;

    public PenEllipse(RenderPen pen, Rectangle bounds) : base(pen)
    {
        this.bounds = bounds;
    }

    public override void Render(CommandBufferRenderContext bufferContext, RenderContext context)
    {
        context.DrawEllipse(pen, bounds);
    }

    public override void Write(BinaryWriter writer)
    {
        // Base fields must be written first because Read restores them first.
        base.Write(writer);
        WriteRectangle(writer, bounds);
    }

    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        bounds = ReadRectangle(reader);
    }
}
