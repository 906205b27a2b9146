/*
 * A recorded command that fills an ellipse with one colour inside a bounding rectangle; when
 * replayed it calls FillEllipse on the render context. It is saved and reloaded as the base colour
 * followed by the bounds.
 */
using System.Drawing;
using System.IO;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;

internal sealed class BrushEllipse : ColoredCommand
{
    private Rectangle bounds;

    public BrushEllipse(Color color, Rectangle bounds) : base(color)
    {
        this.bounds = bounds;
    }

    public BrushEllipse(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext bufferContext, RenderContext context)
    {
        context.FillEllipse(color, bounds);
    }

    public override void Serialize(BinaryWriter writer)
    {
        // Keep this order in step with Deserialize: base colour, then bounds.
        base.Serialize(writer);
        WriteRectangle(writer, bounds);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        // Bounds are read as four ints in the order WriteRectangle wrote them.
        bounds = ReadRectangle(reader);
    }
}
