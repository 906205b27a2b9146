using System.IO;
using System.Drawing;

using BRARIVIA.Rendering;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;

internal sealed class LayoutCommand : RenderItem
{
	private DrawingLayout _drawingLayout;
	private int _layoutId;
	private Point _location;

	public LayoutCommand(DrawingLayout drawingLayout, Point location)
	{
		_drawingLayout = drawingLayout;
		_location = location;
	}

	public LayoutCommand(BinaryReader reader) : base(reader)
	{
	}

	public override void Render(CommandBufferRenderContext owner, RenderContext context)
	{
		context.DrawLayout(_drawingLayout, _location);
	}

	public override void Serialize(BinaryWriter writer)
	{
		// Only the layout ID is stored, not its drawing content.
		writer.Write(_drawingLayout.ID);
		WritePoint(writer, _location);
	}

	public override void Deserialize(BinaryReader reader)
	{
		// The stored ID is kept so the loading context can join this command to the layout it
		// reads back (see Attach).
		_layoutId = reader.ReadInt32();

		_location = ReadPoint(reader);
	}

	internal void Attach(int layoutId, DrawingLayout drawingLayout)
	{
		if (_layoutId == layoutId)
		{
			_drawingLayout = drawingLayout;
		}
	}
}
