/*
 * A recorded command that draws a string with a font, color, bounding rectangle and string format.
 * Render replays it on a RenderContext. It can also be written to and read back from a binary
 * stream.
 */
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;
using BRARIVIA.Rendering.Tools;
using System.Drawing;
using System.IO;

internal sealed class DrawTextCommand : TextCommand
{
    string text;
    Rectangle bounds;
    RenderStringFormat format;
    public DrawTextCommand(string text, RenderFont font, Color color, Rectangle bounds, RenderStringFormat format)
        : base(font, color)
    {
        this.text=text;
        this.bounds=bounds;
        // The format is cloned so that later changes to the caller's format do not alter this
        // command. A null format stays null.
        this.format=format?.Clone();
    }
    public DrawTextCommand(BinaryReader reader) : base(reader)
    {
    }

    public override void Render(CommandBufferRenderContext buffer, RenderContext context)
    {
        context.DrawString(this.text, this.font, this.color, this.bounds, this.format);
    }

    public override void Serialize(BinaryWriter writer)
    {
        // The base fields come first, then text, bounds and format. Deserialize must read them in
        // exactly this order.
        base.Serialize(writer);
        writer.Write(this.text);
        RenderItem.WriteRectangle(writer, this.bounds);
        TextCommand.WriteStringFormat(writer, format);
    }
    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        this.text=reader.ReadString();
        this.bounds=RenderItem.ReadRectangle(reader);
        this.format=TextCommand.ReadStringFormat(reader);
    }
}
