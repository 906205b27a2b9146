/*
 * Base class for recorded drawing commands: each subclass replays itself onto a RenderContext and
 * writes and reads its own fields as binary. The protected helpers store points, point arrays,
 * rectangles and colours as 32-bit ints in a fixed order, and each Read helper mirrors its Write
 * counterpart.
 */
using System.Drawing;
using System.IO;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;

internal abstract class RenderItem
{
    protected RenderItem()
    {
    }

    /// <summary>
    /// Loading constructor: CommandBufferRenderContext.Deserialize builds each command from the
    /// stream through its (BinaryReader) constructor.
    /// </summary>
    protected RenderItem(BinaryReader reader)
    {
        // Deserialize is virtual and runs here before any subclass constructor body, so overrides
        // cannot rely on state set in their own class's constructor.
        Deserialize(reader);
    }

    public abstract void Render(CommandBufferRenderContext bufferContext, RenderContext context);

    public abstract void Serialize(BinaryWriter writer);

    /// <summary>
    /// Deserialize must consume fields in exactly the order Serialize produced them, since the
    /// stream carries no field tags or lengths.
    /// </summary>
    public abstract void Deserialize(BinaryReader reader);

    protected static void WritePoint(BinaryWriter writer, Point point)
    {
        writer.Write(point.X);
        writer.Write(point.Y);
    }

    protected static void WritePoints(BinaryWriter writer, Point[] points)
    {
        // A null array is written as count 0, the same as an empty one.
        int count = points?.Length ?? 0;
        writer.Write(count);
        for (int i = 0; i < count; i++)
        {
            WritePoint(writer, points[i]);
        }
    }

    protected static void WriteRectangle(BinaryWriter writer, Rectangle rectangle)
    {
        writer.Write(rectangle.X);
        writer.Write(rectangle.Y);
        writer.Write(rectangle.Width);
        writer.Write(rectangle.Height);
    }

    protected static void WriteColor(BinaryWriter writer, Color color)
    {
        // Colour is stored as a packed ARGB int, so only the ARGB value survives the round trip,
        // not a named or system colour.
        writer.Write(color.ToArgb());
    }

    protected static Point ReadPoint(BinaryReader reader)
    {
        int x = reader.ReadInt32();
        // Each point takes 8 bytes, X then Y.
        return new Point(x, reader.ReadInt32());
    }

    protected static Point[] ReadPoints(BinaryReader reader)
    {
        Point[] points = null;
        int count = reader.ReadInt32();
        // A count of zero or less gives null, and no point data is read.
        if (count > 0)
        {
            points = new Point[count];
            for (int i = 0; i < count; i++)
            {
                points[i] = ReadPoint(reader);
            }
        }
        return points;
    }

    protected static Rectangle ReadRectangle(BinaryReader reader)
    {
        int x = reader.ReadInt32();
        int y = reader.ReadInt32();
        int width = reader.ReadInt32();
        // Reads X, Y, Width and Height in that order, 16 bytes in total, to match WriteRectangle.
        return new Rectangle(x, y, width, reader.ReadInt32());
    }

    protected static Color ReadColor(BinaryReader reader)
    {
        return Color.FromArgb(reader.ReadInt32());
    }
}
