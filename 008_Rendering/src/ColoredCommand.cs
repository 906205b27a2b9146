/*
 * Base for render commands that carry one fill or text color, which it writes before any data a
 * subclass appends.
 */
using System.Drawing;
using System.IO;

internal abstract class ColoredCommand : RenderItem
{
	protected Color color;

	protected ColoredCommand(Color color)
	{
		this.color = color;
	}

	protected ColoredCommand(BinaryReader reader) : base(reader)
	{
	}

	public override void Serialize(BinaryWriter writer)
	{
		WriteColor(writer, color);
	}

	public override void Deserialize(BinaryReader reader)
	{
		color = ReadColor(reader);
	}
}
