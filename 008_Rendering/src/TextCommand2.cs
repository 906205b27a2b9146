/*
 * Render command that draws a caption in a rectangle using the base font and color, with its
 * fields stored after the base data.
 */
using System.IO;
using System.Drawing;

using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;
using BRARIVIA.Rendering.Tools;

internal sealed class TextCommand2 : TextCommand
{
	private string _caption;
	private Rectangle _rt;

	public TextCommand2(string caption, RenderFont font, Color color, Rectangle rt) : base(font, color)
	{
		_caption = caption;
		_rt = rt;
	}

	public TextCommand2(BinaryReader reader) : base(reader)
	{
	}

	public override void Render(CommandBufferRenderContext owner, RenderContext context)
	{
		context.DrawString(_caption, font, color, _rt);
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// Write(string) length-prefixes the text so ReadString knows where the rectangle begins; a
		// null caption makes this call throw.
		writer.Write(_caption);
		WriteRectangle(writer, _rt);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		_caption = reader.ReadString();
		_rt = ReadRectangle(reader);
	}
}
