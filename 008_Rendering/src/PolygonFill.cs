/*
 * Records a polygon fill with a primary colour, a secondary colour, a point list and a flag, all
 * passed unchanged to the render context's FillPolygon on replay. Saving and loading follow the
 * order given on Serialize.
 */
using System.Drawing;
using System.IO;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;

internal sealed class PolygonFill : ColoredCommand
{
    private Color secondaryColor;
    private Point[] points;
    /// <summary>
    /// FillPolygon decides what this flag means; here it is only stored and passed on.
    /// </summary>
    private bool option;

    public PolygonFill(Color color, Color secondaryColor, Point[] points, bool option) : base(color)
    {
        this.secondaryColor = secondaryColor;
        this.points = points;
        this.option = option;
    }

    public PolygonFill(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext bufferContext, RenderContext context)
    {
        context.FillPolygon(color, secondaryColor, points, option);
    }

    /// <summary>
    /// Stream order is base colour, secondary colour, point count and points, then the flag;
    /// Deserialize mirrors it.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        WriteColor(writer, secondaryColor);
        WritePoints(writer, points);
        writer.Write(option);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        secondaryColor = ReadColor(reader);
        // A stored count of zero reads back as null rather than an empty array, so a command saved
        // with no points is reloaded with null points.
        points = ReadPoints(reader);
        option = reader.ReadBoolean();
    }
}
