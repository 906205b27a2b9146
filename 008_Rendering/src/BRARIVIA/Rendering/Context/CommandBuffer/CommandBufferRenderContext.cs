/*
 * Records drawing calls as a queue of command objects instead of drawing them. The queue can then
 * be replayed onto another render context, or written to and read back from a binary stream. Each
 * drawing method wraps its arguments in a RenderItem and enqueues it. Nested layout contexts come
 * from the surface's factory and wait in a map keyed by layout. Render first replays each of them
 * into its layout and then drains the queue, so one replay uses up the buffer. Serialization tags
 * each command with an index from a fixed type table and rebuilds commands from a constructor that
 * takes the reader.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using BRARIVIA.Rendering.Tools;
using Utils.Common;

namespace BRARIVIA.Rendering.Context.CommandBuffer;

public sealed class CommandBufferRenderContext : RenderContext
{
    /// <summary>
    /// Supplies text measurement, the optional error collector and the factory that makes nested
    /// layout contexts.
    /// </summary>
    private readonly CommandBufferSurface _surface;
    /// <summary>
    /// A first-in-first-out queue, so replay runs commands in the order the drawing methods were
    /// called.
    /// </summary>
    private readonly Queue<RenderItem> _commands = new();
    /// <summary>
    /// Nested contexts from CreateLayoutRenderContext that have not been replayed yet; an entry is
    /// removed once its layout is rendered.
    /// </summary>
    private readonly Dictionary<DrawingLayout, CommandBufferRenderContext> _layouts = new();

    /// <summary>
    /// Holds the clip as it will be once the queued commands run, so ClipBounds can answer during
    /// recording.
    /// </summary>
    private Rectangle _clipBounds;

    /// <summary>
    /// These two maps fix the binary format: the forward map gives the index written for a command
    /// type, and the reverse map gives the type to build when that index is read.
    /// </summary>
    private static readonly Dictionary<Type, int> _commandTypeMap;
    private static readonly Dictionary<int, Type> _indexTypeMap;

    /// <summary>
    /// Indices start at 1 and follow the order of the Add calls: ClearCommand gets 1, PenEllipse 2,
    /// and so on up to PolygonFill at 25. Reordering or inserting a type renumbers the ones after
    /// it, and streams written before the change no longer read back correctly. Adding the same
    /// type twice makes Add throw during type initialization.
    /// </summary>
    static CommandBufferRenderContext()
    {
        _commandTypeMap = new Dictionary<Type, int>();
        var i = 1;
        _commandTypeMap.Add(typeof(ClearCommand), i++);
        _commandTypeMap.Add(typeof(PenEllipse), i++);
        _commandTypeMap.Add(typeof(DrawFillRectangleCommand), i++);
        _commandTypeMap.Add(typeof(LayoutCommand), i++);
        _commandTypeMap.Add(typeof(LineCommand), i++);
        _commandTypeMap.Add(typeof(DrawLinesCommand), i++);
        _commandTypeMap.Add(typeof(PolygonCommand), i++);
        _commandTypeMap.Add(typeof(RectangleOutlineCommand), i++);
        _commandTypeMap.Add(typeof(DrawImageCommand), i++);
        _commandTypeMap.Add(typeof(TextCommand2), i++);
        _commandTypeMap.Add(typeof(DrawTextCommand), i++);
        _commandTypeMap.Add(typeof(DrawStringCommand), i++);
        _commandTypeMap.Add(typeof(DrawFormattedStringCommand), i++);
        _commandTypeMap.Add(typeof(BrushEllipse), i++);
        _commandTypeMap.Add(typeof(HistogramFill), i++);
        _commandTypeMap.Add(typeof(FillPolygonCommand), i++);
        _commandTypeMap.Add(typeof(RectangleFillCommand), i++);
        _commandTypeMap.Add(typeof(FillRectangleCommand), i++);
        _commandTypeMap.Add(typeof(ResetClipCommand), i++);
        _commandTypeMap.Add(typeof(SetClipCommand), i++);
        _commandTypeMap.Add(typeof(InterpolationSetting), i++);
        _commandTypeMap.Add(typeof(SmoothingModeCommand), i++);
        _commandTypeMap.Add(typeof(TextHintCommand), i++);
        _commandTypeMap.Add(typeof(TranslateCommand), i++);
        _commandTypeMap.Add(typeof(PolygonFill), i++);

        // Built from the forward map, so both maps always hold the same pairs.
        _indexTypeMap = new Dictionary<int, Type>();
        foreach (var pair in _commandTypeMap)
        {
            _indexTypeMap.Add(pair.Value, pair.Key);
        }
    }

    public CommandBufferRenderContext(Size size, CommandBufferSurface surface)
    {
        SetSize(size);
        _surface = surface;
        // A new context starts with a clip that covers its whole size.
        _clipBounds = new Rectangle(0, 0, Size.Width, Size.Height);
    }

    protected internal override string Name => "Command buffer rendering";

    public override Rectangle ClipBounds => _clipBounds;

    public override string ToString() => $"Command buffer render {GetHashCode()}";

    #region Drawing

    public override int SetInterpolationMode(RenderInterpolationModes interpolationMode)
        => AddCommand(new InterpolationSetting(interpolationMode));

    public override int SetTextRenderingHint(RenderTextRenderingHint textRenderingHint)
    {
        // The base state is updated right away, as well as the setting being queued for replay.
        base.SetTextRenderingHint(textRenderingHint);
        return AddCommand(new TextHintCommand(textRenderingHint));
    }

    public override int SetSmoothingMode(RenderSmoothingModes smoothingMode) => AddCommand(new SmoothingModeCommand(smoothingMode));

    public override int DrawLine(RenderPen pen, int x1, int y1, int x2, int y2) => AddCommand(new LineCommand(pen, x1, y1, x2, y2));

    public override int DrawLines(RenderPen pen, Point[] points) => AddCommand(new DrawLinesCommand(pen, points));

    public override int DrawRectangle(RenderPen pen, Rectangle rect) => AddCommand(new RectangleOutlineCommand(pen, rect));

    public override int DrawEllipse(RenderPen pen, Rectangle rect) => AddCommand(new PenEllipse(pen, rect));

    public override int DrawPolygon(RenderPen pen, Point[] points) => AddCommand(new PolygonCommand(pen, points));

    public override int Clear(Color color) => AddCommand(new ClearCommand(color));

    public override int FillRectangle(Color brush, Rectangle rect) => AddCommand(new RectangleFillCommand(brush, rect));

    public override int FillRectangle(Color brush1, Color brush2, Rectangle rect, bool vertical)
        => AddCommand(new FillRectangleCommand(brush1, brush2, rect, vertical));

    public override int FillPolygon(Color brush, Point[] points) => AddCommand(new FillPolygonCommand(brush, points));

    public override int FillPolygon(Color brushStart, Color brushEnd, Point[] points, bool vertical)
        => AddCommand(new PolygonFill(brushStart, brushEnd, points, vertical));

    public override int FillHistogram(Color brush, Point[] points) => AddCommand(new HistogramFill(brush, points));

    public override int FillEllipse(Color brush, Rectangle rect) => AddCommand(new BrushEllipse(brush, rect));

    public override int DrawFillRectangle(RenderPen pen, Color brush, Rectangle rect) => AddCommand(new DrawFillRectangleCommand(pen, brush, rect));

    public override int DrawString(string s, RenderFont font, Color brush, int x, int y) => AddCommand(new DrawStringCommand(s, font, brush, x, y));

    public override int DrawString(string s, RenderFont font, Color brush, int x, int y, RenderStringFormat format)
        => AddCommand(new DrawFormattedStringCommand(s, font, brush, x, y, format));

    public override int DrawString(string s, RenderFont font, Color brush, Rectangle layoutRectangle)
    {
        CheckStringRectangle(ref layoutRectangle);
        return AddCommand(new TextCommand2(s, font, brush, layoutRectangle));
    }

    public override int DrawString(string s, RenderFont font, Color brush, Rectangle layoutRectangle, RenderStringFormat format)
    {
        CheckStringRectangle(ref layoutRectangle);
        return AddCommand(new DrawTextCommand(s, font, brush, layoutRectangle, format));
    }

    /// <summary>
    /// Measuring is not recorded. The surface's text renderer answers at once, using the
    /// anti-aliasing this context picks from its state and the font size.
    /// </summary>
    public override Size MeasureString(string text, RenderFont font) => _surface.TextRenderer.MeasureString(GetFontAntiAliasingByStateAndSize(font),
        text, font);

    public override Rectangle MeasureStringWithOverhang(string text, RenderFont renderFont) =>
        _surface.TextRenderer.MeasureStringWithOverhang(GetFontAntiAliasingByStateAndSize(renderFont), text, renderFont);


    public override int DrawStaticImage(Image image, Rectangle dest) => AddCommand(new DrawImageCommand(image, dest));

    /// <summary>
    /// Only the layout and its position are queued; what is drawn into the layout comes from a
    /// nested context made by CreateLayoutRenderContext.
    /// </summary>
    public override int DrawLayout(DrawingLayout layout, Point point = default) => AddCommand(new LayoutCommand(layout, point));

    #endregion

    public override int SetClip(Rectangle rect)
    {
        // The field is set before the command is queued so ClipBounds shows the new clip at once.
        _clipBounds = rect;
        return AddCommand(new SetClipCommand(rect));
    }

    public override int ResetClip()
    {
        var size = Size;
        // Resets to the full size of this context, the same rectangle the constructor sets.
        _clipBounds = new Rectangle(0, 0, size.Width, size.Height);
        return AddCommand(new ResetClipCommand());
    }

    public override int TranslateTransform(int dx, int dy) => AddCommand(new TranslateCommand(dx, dy));

    /// <summary>
    /// Makes a context the size of the layout through the surface's factory and registers it so
    /// Render replays it. Dictionary.Add throws if the same layout is registered twice before a
    /// Render clears the map.
    /// </summary>
    public override RenderContext CreateLayoutRenderContext(DrawingLayout layout)
    {
        var context = _surface.GetContextFactory().Invoke(layout.Size, _surface);
        _layouts.Add(layout, context);
        return context;
    }

    /// <summary>
    /// Only reports a negative width or height to the surface's error collector, when one is set.
    /// The rectangle is not changed, and the caller still queues the command.
    /// </summary>
    private void CheckStringRectangle(ref Rectangle rect)
    {
        if ((rect.Width < 0) || (rect.Height < 0))
        {
            _surface.ErrorCollector?.AddException(new ArgumentOutOfRangeException($"Incorrect rectangle = {rect}"));
        }
    }

    /// <summary>
    /// Null commands are dropped, and the result is always 0.
    /// </summary>
    private int AddCommand(RenderItem command)
    {
        if (command != null)
        {
            _commands.Enqueue(command);
        }

        return 0;
    }

    /// <summary>
    /// Copies the font anti-aliasing minimum size to the target. It then replays every pending
    /// layout, clears the map and dequeues each command, rendering it with this context as source
    /// and the target as destination. Because commands are dequeued, a second call with nothing new
    /// recorded draws nothing.
    /// </summary>
    public int Render(RenderContext renderContext)
    {
        if (renderContext == null)
        {
            throw new ArgumentNullException(nameof(renderContext));
        }

        if (!IsValid || !renderContext.IsValid)
        {
            throw new RenderException("Render context is invalid");
        }

        renderContext.SetFontAntiAliasingMinSize(FontAntiAliasingMinSize);

        // The keys are copied first because RenderLayoutIfNeed removes entries, and removing
        // entries while enumerating the live dictionary would throw.
        var drawingLayouts = _layouts.Keys.ToArray();
        foreach (var drawingLayout in drawingLayouts)
        {
            RenderLayoutIfNeed(drawingLayout, renderContext);
        }

        _layouts.Clear();

        while (_commands.Count > 0)
        {
            _commands.Dequeue()?.Render(this, renderContext);
        }

        return 0;
    }

    /// <summary>
    /// Does nothing and returns 0 when the layout is not in the map, for example when it has
    /// already been rendered and removed.
    /// </summary>
    public int RenderLayoutIfNeed(DrawingLayout drawingLayout, RenderContext parentRenderContext)
    {
        if (!IsValid || (drawingLayout == null) || (parentRenderContext == null))
        {
            throw new RenderException("Render context is invalid");
        }

        if (_layouts.TryGetValue(drawingLayout, out var context))
        {
            RenderContext layoutRenderContext = null;
            try
            {
                // The layout is sized to the nested context and begun on the parent. The nested
                // commands are then replayed into the context the layout returns.
                drawingLayout.SetSizeAndCheckIsNeedToRedraw(parentRenderContext, context.Size.Width, context.Size.Height);
                layoutRenderContext = drawingLayout.BeginRender(parentRenderContext);
                context.Render(layoutRenderContext);
            }
            finally
            {
                // Runs even when BeginRender or the replay throws; if BeginRender did not return,
                // EndRender gets null.
                drawingLayout.EndRender(layoutRenderContext);
            }

            // Removing the entry means each layout is replayed at most once for each recording.
            _layouts.Remove(drawingLayout);
        }

        return 0;
    }

    #region Serialization

    /// <summary>
    /// Writes width and height, then the command count, then an index and payload for each command.
    /// After that it writes the layout count and, for each layout, its ID, two size values and the
    /// nested context in this same format, recursively.
    /// </summary>
    public void Serialize(BinaryWriter writer)
    {
        writer.Write(Size.Width);
        writer.Write(Size.Height);
        writer.Write(_commands.Count);

        foreach (var command in _commands)
        {
            // Only non-null commands whose type is in the table are written.
            if (command != null && _commandTypeMap.TryGetValue(command.GetType(), out var index))
            {
                writer.Write(index);
                command.Serialize(writer);
            }
        }

        writer.Write(_layouts.Count);
        foreach (var pair in _layouts)
        {
            var (layout, context) = pair;
            writer.Write(layout.ID);
            // This context's size is written here, not the nested one's; Deserialize reads these
            // two values and discards them.
            writer.Write(Size.Width);
            writer.Write(Size.Height);
            context.Serialize(writer);
        }
    }

    #endregion

    #region Deserialization

    /// <summary>
    /// Reads the format Serialize writes. The callback supplies a fresh context for every level,
    /// nested ones included.
    /// </summary>
    public static CommandBufferRenderContext Deserialize(BinaryReader reader,
        Func<Size, CommandBufferRenderContext> createRenderContext)
    {
        var contextWidth = reader.ReadInt32();
        var contextHeight = reader.ReadInt32();
        var context = createRenderContext(new Size(contextWidth, contextHeight));
        var commandsCount = reader.ReadInt32();
        for (var i = 0; i < commandsCount; i++)
        {
            var type = reader.ReadInt32();
            if (_indexTypeMap.TryGetValue(type, out var commandType) &&
                Activator.CreateInstance(commandType, (object)reader) is RenderItem command)
            {
                context._commands.Enqueue(command);
            }
        }

        commandsCount = reader.ReadInt32();
        for (var i = 0; i < commandsCount; i++)
        {
            // Nested contexts are read recursively, each after the ID and size Serialize writes
            // before it. A new layout stands for the saved one and is joined to the layout
            // commands that carry its ID.
            var layoutId = reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            var currentContext = Deserialize(reader, createRenderContext);
            if (currentContext != null)
            {
                DrawingLayout layout = new DrawingLayout();
                foreach (var layoutCommand in context._commands.OfType<LayoutCommand>())
                {
                    layoutCommand.Attach(layoutId, layout);
                }
                context._layouts.Add(layout, currentContext);
            }
        }

        return context;
    }

    #endregion
}
