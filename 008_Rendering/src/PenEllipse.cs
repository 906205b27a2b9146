/*
 * Records an ellipse outline drawn with a RenderPen inside a bounding rectangle; on replay it
 * calls DrawEllipse on the render context. The base class saves and loads the pen, and the bounds
 * follow as four ints.
 */
using System.Drawing;
using System.IO;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;
using BRARIVIA.Rendering.Tools;

internal sealed class PenEllipse : PenCommand
{
    private Rectangle bounds;

    public PenEllipse(RenderPen pen, Rectangle bounds) : base(pen)
    {
        this.bounds = bounds;
    }

    public PenEllipse(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext bufferContext, RenderContext context)
    {
        context.DrawEllipse(pen, bounds);
    }

    public override void Serialize(BinaryWriter writer)
    {
        // Base fields must be written first because Deserialize restores them first.
        base.Serialize(writer);
        WriteRectangle(writer, bounds);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        bounds = ReadRectangle(reader);
    }
}
