/*
 * Records drawing calls as command objects that can be replayed onto a wrapped RenderContext and
 * written to or read back from a binary stream. Each command keeps the arguments of one call, and
 * Render forwards them to the matching method of the wrapped context. Serialize writes those
 * arguments with a BinaryWriter, and Deserialize reads them back in the same order. Color-bearing
 * commands build on ColoredCommand and pen-bearing ones on PenCommand, whose part of the stream
 * always comes before the subclass's own fields. TextCommand supplies the shared font and color
 * layout and the string-format helpers for text commands.
 */
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;
using BRARIVIA.Rendering.Tools;
using System.Drawing;
using System.IO;

/// <summary>
/// Carries only the color held by ColoredCommand, so its Serialize and Deserialize add nothing
/// beyond the base.
/// </summary>
internal sealed class ClearCommand : ColoredCommand
{
    public ClearCommand(Color color) : base(color)
    {
    }

    public ClearCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext wrappedContext)
    {
        wrappedContext.Clear(color);
    }

    public override void Serialize(BinaryWriter bw)
    {
        base.Serialize(bw);
    }

    public override void Deserialize(BinaryReader br)
    {
        base.Deserialize(br);
    }
}

internal sealed class FillRectangleCommand : ColoredCommand
{
    /// <summary>
    /// A second color that is passed to FillRectangle next to the base color.
    /// </summary>
    private Color brushColor;

    private Rectangle rect;

    private bool antiAlias;

    /// <summary>
    /// The first color goes to the base and becomes the first argument of FillRectangle. The second
    /// color is stored as brushColor and is passed after it.
    /// </summary>
    public FillRectangleCommand(Color color, Color color2, Rectangle rect, bool antiAlias)
        : base(color)
    {
        this.brushColor = color2;
        this.rect = rect;
        this.antiAlias = antiAlias;
    }

    public FillRectangleCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext wrappedContext)
    {
        wrappedContext.FillRectangle(color, brushColor, rect, antiAlias);
    }

    /// <summary>
    /// Field order here must match Deserialize exactly: base color, brush color, rectangle, anti-alias
    /// flag.
    /// </summary>
    public override void Serialize(BinaryWriter bw)
    {
        base.Serialize(bw);

        RenderItem.WriteColor(bw, brushColor);
        RenderItem.WriteRectangle(bw, rect);
        bw.Write(antiAlias);
    }

    public override void Deserialize(BinaryReader br)
    {
        base.Deserialize(br);

        brushColor = RenderItem.ReadColor(br);
        rect = RenderItem.ReadRectangle(br);
        // Written last, so it is read last. Reading any field out of turn would shift every later
        // read from the stream.
        antiAlias = br.ReadBoolean();
    }
}

internal sealed class FillPolygonCommand : ColoredCommand
{
    private Point[] points;

    public FillPolygonCommand(Color color, Point[] points)
        : base(color)
    {
        // The array is cloned so that later changes the caller makes to its array do not change
        // the recorded polygon. Point is a struct, so the clone holds copies of the points; a null
        // array stays null.
        this.points = points?.Clone() as Point[];
    }

    public FillPolygonCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext wrappedContext)
    {
        wrappedContext.FillPolygon(color, points);
    }

    public override void Serialize(BinaryWriter bw)
    {
        base.Serialize(bw);

        // The points follow the base color, and ReadPoints reads them back from the same position.
        RenderItem.WritePoints(bw, points);
    }

    public override void Deserialize(BinaryReader br)
    {
        base.Deserialize(br);

        points = RenderItem.ReadPoints(br);
    }
}


internal sealed class DrawLinesCommand : PenCommand
{
    private Point[] points;

    public DrawLinesCommand(RenderPen pen, Point[] points)
        : base(pen)
    {
        // Cloned for the same reason as in FillPolygonCommand, so the recorded line path stays
        // fixed after the call.
        this.points = points?.Clone() as Point[];
    }

    public DrawLinesCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext wrappedContext)
    {
        // The pen is the clone taken by the PenCommand constructor, or the pen rebuilt by
        // PenCommand.Deserialize.
        wrappedContext.DrawLines(pen, points);
    }

    public override void Serialize(BinaryWriter bw)
    {
        base.Serialize(bw);

        RenderItem.WritePoints(bw, points);
    }

    public override void Deserialize(BinaryReader br)
    {
        base.Deserialize(br);

        points = RenderItem.ReadPoints(br);
    }
}

/// <summary>
/// The image itself is not serialized; after Deserialize only the destination rectangle is restored and
/// the image field keeps whatever it held before.
/// </summary>
internal sealed class DrawImageCommand : RenderItem
{
    /// <summary>
    /// Held by reference and never written to the stream.
    /// </summary>
    private Image image;

    private Rectangle destRect;

    public DrawImageCommand(Image image, Rectangle destRect)
    {
        this.image = image;
        this.destRect = destRect;
    }

    public DrawImageCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext wrappedContext)
    {
        wrappedContext.DrawStaticImage(image, destRect);
    }

    public override void Serialize(BinaryWriter bw)
    {
        // Unlike the colored and pen commands, this method does not call base.Serialize, so the
        // rectangle is the only thing in the stream for this command.
        RenderItem.WriteRectangle(bw, destRect);
    }

    public override void Deserialize(BinaryReader br)
    {
        destRect = RenderItem.ReadRectangle(br);
    }
}

/// <summary>
/// Shared base for text commands: it holds the font and color and provides helpers for an optional
/// string format.
/// </summary>
internal abstract class TextCommand : RenderItem
{
    protected RenderFont font;

    protected Color color;

    protected TextCommand(RenderFont font, Color color)
    {
        this.font = font;
        this.color = color;
    }

    protected TextCommand(BinaryReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Layout is family string, style as one byte, size as single, then color; Deserialize reads in the
    /// same order.
    /// </summary>
    public override void Serialize(BinaryWriter bw)
    {
        bw.Write(this.font.FontFamily);
        // The style is narrowed to one byte. The System.Drawing.FontStyle flags (Bold 1, Italic 2,
        // Underline 4, Strikeout 8) all fit, so a combined style such as Bold|Italic survives as
        // 3.
        bw.Write((byte)this.font.Style);
        bw.Write(this.font.Size);
        RenderItem.WriteColor(bw, color);
    }

    public override void Deserialize(BinaryReader br)
    {
        var fontFamily = br.ReadString();
        var fontStyle = (System.Drawing.FontStyle)br.ReadByte();
        var fontSize = br.ReadSingle();
        // The stream order is family, style, size, but the RenderFont constructor takes family,
        // size, style, so the locals are reordered here.
        this.font = new RenderFont(fontFamily, fontSize, fontStyle);
        color = RenderItem.ReadColor(br);
    }

    /// <summary>
    /// Writes a presence flag first. A null format writes only false; otherwise the flag is
    /// followed by four fields, 8 bytes in total (1 + 1 + 4 + 1 + 1).
    /// </summary>
    protected static void WriteStringFormat(BinaryWriter bw, RenderStringFormat format)
    {
        if (format == null)
        {
            bw.Write(false);
            return;
        }

        bw.Write(true);

        bw.Write((byte)format.Alignment);
        // FormatFlags is written as an int because StringFormatFlags values go past the byte
        // range; NoClip, for example, is 0x4000.
        bw.Write((int)format.FormatFlags);
        bw.Write((byte)format.LineAlignment);
        bw.Write((byte)format.Trimming);
    }

    protected static RenderStringFormat ReadStringFormat(BinaryReader br)
    {
        // Stays null when the presence flag is false, which mirrors a null format passed to
        // WriteStringFormat.
        RenderStringFormat format = null;

        if (br.ReadBoolean())
        {
            format = new RenderStringFormat();
            format.Alignment = (StringAlignment)br.ReadByte();
            format.FormatFlags = (StringFormatFlags)br.ReadInt32();
            format.LineAlignment = (StringAlignment)br.ReadByte();
            format.Trimming = (StringTrimming)br.ReadByte();
        }

        return format;
    }
}

internal sealed class DrawFillRectangleCommand : PenCommand
{
    /// <summary>
    /// The fill color that DrawFillRectangle receives alongside the pen.
    /// </summary>
    Color ForeColor;

    Rectangle rect;

    public DrawFillRectangleCommand(RenderPen pen, Color color, Rectangle rect)
        : base(pen)
    {
        this.ForeColor = color;
        this.rect = rect;
    }

    public DrawFillRectangleCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext wrappedContext)
    {
        wrappedContext.DrawFillRectangle(pen, ForeColor, rect);
    }

    /// <summary>
    /// The pen goes first via the base, then the fill color and rectangle; Deserialize mirrors this.
    /// </summary>
    public override void Serialize(BinaryWriter bw)
    {
        base.Serialize(bw);

        RenderItem.WriteColor(bw, ForeColor);
        RenderItem.WriteRectangle(bw, rect);
    }

    public override void Deserialize(BinaryReader br)
    {
        base.Deserialize(br);

        ForeColor = RenderItem.ReadColor(br);
        rect = RenderItem.ReadRectangle(br);
    }
}

/// <summary>
/// Base for commands drawn with a pen: it keeps its own copy of the pen and writes the pen's color,
/// width, dash style, dash pattern and optional arrow caps in one fixed order.
/// </summary>
internal abstract class PenCommand : RenderItem
{
    protected RenderPen pen;

    protected PenCommand(RenderPen pen)
    {
        // The pen is cloned so that later changes to the caller's pen do not alter the recorded
        // command. A null pen stays null.
        this.pen = pen?.Clone();
    }

    protected PenCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Serialize(BinaryWriter bw)
    {
        // A presence flag leads, as for the caps below, so a null pen comes back null.
        bw.Write(pen != null);
        if (pen == null)
            return;

        RenderItem.WriteColor(bw, pen.Color);
        bw.Write(pen.Width);
        bw.Write((byte)pen.DashStyle);

        var dashs = pen.DashPattern;
        if (dashs == null)
        {
            // A null pattern and an empty one both write a length of 0, and Deserialize then
            // leaves DashPattern unset for either case.
            bw.Write((byte)0);
        }
        else
        {
            // The length takes one byte and is followed by that many singles; a pattern {4, 2, 1}
            // is written as 3, 4f, 2f, 1f.
            bw.Write((byte)dashs.Length);
            foreach (var value in dashs) { bw.Write(value); }
        }

        var startCap = pen.CustomStartCap;
        if (startCap == null)
        {
            bw.Write(false);
        }
        else
        {
            bw.Write(true);
            // A cap is written as width, height and filled. Deserialize passes the values to the
            // RenderAdjustableArrowCap constructor in that same order.
            bw.Write(startCap.Width);
            bw.Write(startCap.Height);
            bw.Write(startCap.IsFilled());
        }

        var endCap = pen.CustomEndCap;
        if (endCap == null)
        {
            bw.Write(false);
        }
        else
        {
            bw.Write(true);
            bw.Write(endCap.Width);
            bw.Write(endCap.Height);
            bw.Write(endCap.IsFilled());
        }
    }

    public override void Deserialize(BinaryReader br)
    {
        // A false flag returns at once and leaves pen as it was.
        if (!br.ReadBoolean())
            return;

        // C# evaluates arguments left to right, so the color is read before the width, matching
        // the order in which they were written.
        pen = new RenderPen(RenderItem.ReadColor(br), br.ReadSingle());

        var dashStyle = (System.Drawing.Drawing2D.DashStyle)br.ReadByte();

        var dashLength = br.ReadByte();
        if (dashLength > 0)
        {
            var dashs = new float[dashLength];
            for (int i = 0; i < dashLength; i++) { dashs[i] = br.ReadSingle(); }
            pen.DashPattern = dashs;
        }

        var hasStartCap = br.ReadBoolean();
        if (hasStartCap)
        {
            // The three reads run in argument order (width, height, filled), which keeps them
            // aligned with Serialize.
            pen.CustomStartCap = new RenderAdjustableArrowCap(br.ReadSingle(), br.ReadSingle(), br.ReadBoolean());
        }

        var hasEndCap = br.ReadBoolean();
        if (hasEndCap)
        {
            pen.CustomEndCap = new RenderAdjustableArrowCap(br.ReadSingle(), br.ReadSingle(), br.ReadBoolean());
        }

        // The style is assigned last, after the pattern and caps, so the recorded value is the one
        // the pen keeps, whatever the earlier assignments did to it.
        pen.DashStyle = dashStyle;
    }
}
