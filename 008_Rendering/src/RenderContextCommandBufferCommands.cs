/*
 * Command-buffer records for clip, polygon and text calls: each captures its arguments when
 * recorded and can write them to a BinaryWriter and read them back. Render replays the matching
 * call on the target RenderContext. Each Serialize and Deserialize pair handles the fields in the
 * same order, after the pen or font data that the base class reads and writes.
 */
using System.IO;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;
using BRARIVIA.Rendering.Tools;

/// <inheritdoc />
/// <summary>
/// Clips to the origional size map
/// </summary>
internal sealed class ResetClipCommand : RenderItem
{
    /// <summary>
    /// Carries no payload, so Serialize and Deserialize below read and write nothing.
    /// </summary>
    public ResetClipCommand()
    {
    }

    public ResetClipCommand(BinaryReader reader) : base(reader)
    {
    }

    /// <inheritdoc />
    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext context)
    {
        // Restores the target context's full clip at replay time.
        context.ResetClip();
    }
    
    public override void Serialize(BinaryWriter bw)
    {
        
    }
    
    public override void Deserialize(BinaryReader br)
    {
        
    }
}

/// <inheritdoc />
/// <summary>
/// This clips all the Graphics drawn afterwards to the Rectangle
/// </summary>
internal sealed class SetClipCommand : RenderItem
{
    /// <summary>
    /// Replayed unchanged, so the target interprets it in whatever transform is current when the
    /// command runs.
    /// </summary>
    private System.Drawing.Rectangle clipRectangle;

    public SetClipCommand(System.Drawing.Rectangle clip)
    {
        this.clipRectangle = clip;
    }
    
    public SetClipCommand(BinaryReader reader) : base(reader)
    {
    }

    /// <inheritdoc />
    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext context)
    {
        context.SetClip(this.clipRectangle);
    }
    
    public override void Serialize(BinaryWriter bw)
    {
        // The rectangle is the whole payload of this command, written and read through the base
        // helpers.
        WriteRectangle(bw, clipRectangle);
    }
    
    public override void Deserialize(BinaryReader br)
    {
        clipRectangle = ReadRectangle(br);
    }
}

/// <inheritdoc />
/// <summary>
/// A closed polygon of lines
/// </summary>
internal sealed class PolygonCommand : PenCommand
{
    private System.Drawing.Point[] renderPoints;

    /// <inheritdoc />
    public PolygonCommand(RenderPen pen, System.Drawing.Point[] points) : base(pen)
    {
        // The array is copied so that later changes to the caller's array don't alter the recorded
        // command; Point is a struct, so the copy holds the values.
        this.renderPoints = points.Clone() as System.Drawing.Point[];
    }

    public PolygonCommand(BinaryReader reader) : base(reader)
    {
    }

    /// <inheritdoc />
    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext context)
    {
        // On a bitmap context, fewer than 2 points draw nothing.
        context.DrawPolygon(this.pen, this.renderPoints);
    }
    
    public override void Serialize(BinaryWriter writer)
    {
        // The pen data is written by the base class first, and Deserialize reads it back in the
        // same order.
        base.Serialize(writer);

        WritePoints(writer, this.renderPoints);
    }
    
    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        this.renderPoints = ReadPoints(reader);
    }
}

/// <inheritdoc />
internal sealed class DrawFormattedStringCommand : TextCommand
{
    private string text;
    private int x;
    private int y;
    private RenderStringFormat stringFormat;

    public DrawFormattedStringCommand(string text, RenderFont font, System.Drawing.Color color, int x, int y, RenderStringFormat format) 
        : base(font, color)
    {
        this.text = text;
        this.x = x;
        this.y = y;
        // The format is copied for the same reason as the points in PolygonCommand; a null format
        // stays null.
        this.stringFormat = format?.Clone();
    }

    public DrawFormattedStringCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext context)
    {
        context.DrawString(this.text, this.font, this.color, this.x, this.y, this.stringFormat);
    }

    public override void Serialize(BinaryWriter bw)
    {
        base.Serialize(bw);
        
        // BinaryWriter writes the string length-prefixed and throws on null text; Deserialize
        // reads back text, x, y, then the format, in this order.
        bw.Write(this.text);
        bw.Write(this.x);
        bw.Write(this.y);

        WriteStringFormat(bw, this.stringFormat);
    }

    public override void Deserialize(BinaryReader br)
    {
        base.Deserialize(br);
        
        this.text = br.ReadString();
        this.x = br.ReadInt32();
        this.y = br.ReadInt32();
        
        this.stringFormat = ReadStringFormat(br);
    }
}

/// <inheritdoc />
internal sealed class DrawStringCommand : TextCommand
{
    private string text;
    private int x;
    private int y;
    
    public DrawStringCommand(string text, RenderFont font, System.Drawing.Color color, int x, int y) 
        : base(font, color)
    {
        this.text = text;
        this.x = x;
        this.y = y;
    }
    
    public DrawStringCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext commandBufferRenderContext, RenderContext context)
    {
        context.DrawString(this.text, this.font, this.color, this.x, this.y);
    }
    
    public override void Serialize(BinaryWriter bw)
    {
        base.Serialize(bw);
        
        // Written after the base font and colour data, in the order Deserialize reads it.
        bw.Write(this.text);
        bw.Write(this.x);
        bw.Write(this.y);
    }
    
    public override void Deserialize(BinaryReader br)
    {
        base.Deserialize(br);
        
        // Field order must match Serialize: text, x, y after the base font and colour.
        this.text = br.ReadString();
        this.x = br.ReadInt32();
        this.y = br.ReadInt32();
    }
}
