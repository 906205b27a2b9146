/*
 * Hosts a pluggable render surface inside a WPF control and drives drawing and mouse input for it.
 * The constructor takes a surface from RenderSurfaceFactory; if none is returned, it falls back to
 * a bitmap-backed surface shown through a WPF Image. On Loaded the control builds either a
 * WindowsFormsHost whose child control's handle is given to the surface, or a Canvas holding that
 * Image, and then initializes the surface. Invalidate drives each frame: it can record the Render
 * subscribers into a command buffer first, then replays them onto the surface between BeginRender
 * and EndRender and times both phases. WPF mouse input is scaled to device pixels with the cached
 * DPI factor, WinForms input is forwarded unchanged, and both reach subscribers through the same
 * lock-free event fields. isReady, _rendering and _renderReady keep rendering in step with
 * Unloaded and DeInit.
 */
using BRARIVIA.Rendering.Context;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using BRARIVIA.Rendering.Context.CommandBuffer;
using Utils.Common.Logging;
using BRARIVIA.Rendering.Testing;

namespace BRARIVIA.Rendering.Control
{
    public class RenderControl : UserControl
    {
        #region Fields
        /// <summary>
        /// Created in OnRenderControlLoaded only when UseWinFormsHost is true; it holds
        /// _winFormsControl as its child.
        /// </summary>
        private System.Windows.Forms.Integration.WindowsFormsHost _windowsFormsHost;
        /// <summary>
        /// Non-null only while UseProfiling is true; it is passed to the surface factory and read
        /// by DoRenderContext to publish timing counters.
        /// </summary>
        private Profiler _profiler;
        /// <summary>
        /// Receives the recorded drawing commands when RenderWithCommandBuffer is on; it gets the
        /// error collector and the surface's TextRenderer so that recording works like direct
        /// drawing.
        /// </summary>
        private readonly CommandBufferSurface _commandBufferSurface;
        private bool _useProfiling;
        /// <summary>
        /// The WinForms child whose window handle the render surface draws into; SetFocus prefers
        /// it over the WPF control when it exists.
        /// </summary>
        private WinFormsControl _winFormsControl;
        /// <summary>
        /// Starts true and is cleared by the constructor when the bitmap fallback surface is used,
        /// which makes OnRenderControlLoaded build the WPF Image path instead.
        /// </summary>
        private bool _useWinFormsHost = true;
        /// <summary>
        /// Shared by the render surface and the command buffer surface, so errors from either
        /// drawing path end up in one collector.
        /// </summary>
        private readonly ExceptionCollector _errorCollector = new ExceptionCollector();
        private IRenderSurface _renderSurface;
        private Point _lastClickPosition;
        /// <summary>
        /// (-1,-1) means no move has been seen yet; OnMouseMove only records the first real
        /// position and raises nothing for it.
        /// </summary>
        private Point _lastMouseMovePosition = new Point(-1, -1);
        /// <summary>
        /// Set by OnMouseDown before the base class handles the event, so it changes even when the
        /// press is handled elsewhere.
        /// </summary>
        private Point _lastMousePosition = new Point(-1, -1);
        public float FontAntiAliasingMinSize = DefaultFontAntiAliasingMinSize; // Min font size to enable use anti-aliasing

        private RenderControlMouseEventHandler RenderControlShowContextMenuField;   // The default mouse handler if nothing else is connected. Will display context menu if specified
        private EventHandler RenderControlResizeField;
        private EventHandler RenderControlMouseLeaveField;
        private EventHandler RenderControlMouseEnterField;
        private RenderControlMouseEventHandler RenderControlMouseDownField;
        private RenderControlMouseEventHandler RenderControlMouseUpField;
        private RenderControlMouseEventHandler RenderControlMouseMoveField;
        private RenderControlMouseEventHandler RenderControlMouseClickField;
        private RenderControlMouseEventHandler RenderControlMouseDoubleClickField;
        private RenderControlMouseEventHandler RenderControlMouseWheelField;

        /// <summary>
        /// Static default copied into each new instance's FontAntiAliasingMinSize; changing it
        /// later does not affect controls already created.
        /// </summary>
        public static float DefaultFontAntiAliasingMinSize = 14;
        /// <summary>
        /// Passed to the surface factory together with the requested type.
        /// </summary>
        public static RenderContextType DefaultRenderContextType = RenderContextType.GDIPlus;

        /// <summary>
        /// Only created on the non-WinForms path; OnRender(DrawingContext) skips when it is null,
        /// which keeps the WinForms path out of WPF's own rendering.
        /// </summary>
        private Image _wpfImage;
        /// <summary>
        /// Device pixels per WPF unit on each axis, refreshed by UpdateDpiScale; for example 1.5 on
        /// both axes at 144 DPI.
        /// </summary>
        private Size _dpi;

        /// <summary>
        /// 0 when idle and 1 while Invalidate is drawing; claimed with Interlocked.CompareExchange
        /// so a second Invalidate returns at once instead of drawing at the same time.
        /// </summary>
        private volatile int _rendering;

        /// <summary>
        /// Starts signaled and is reset only while a frame is drawn, so DeInit can wait for a
        /// running frame to finish before it tears the surface down.
        /// </summary>
        private System.Threading.ManualResetEvent _renderReady = new System.Threading.ManualResetEvent(true);

        /// <summary>
        /// On by default: frames are recorded into a command buffer first and replayed onto the
        /// surface afterwards.
        /// </summary>
        private bool _renderWithCommandBuffer = true;
        private readonly RenderControlCounters _counters = new RenderControlCounters();   // Storage of performance counters for the RenderControl

        /// <summary>
        /// Multicast target of the Render event; each subscriber receives the context it should
        /// draw into, either the command buffer or the surface context.
        /// </summary>
        private Action<RenderContext> _render;
        /// <summary>
        /// Set by the Loaded handler once the surface is initialized and cleared by Unloaded and
        /// DeInit; Invalidate, RenderDirect, CreateCommandBuffer and OnRender(DrawingContext) all
        /// check it.
        /// </summary>
        internal volatile bool isReady;

        private RenderControlWatcher _testingWatcher; // If a RenderControlWatcher has been attached to the control it will be stored here
        #endregion        

        #region Constructor
        /// <summary>
        /// The order matters: UseProfiling must be set first so that _profiler exists when the
        /// factory and the fallback wrapper receive it, and the surface must exist before
        /// ErrorCollector is assigned to it.
        /// </summary>
        public RenderControl(RenderContextType renderContextType)
        {
            // Setting this creates a Profiler and a RenderControlWatcher when the test framework
            // is active.
            UseProfiling = RenderContext.UseTestFramework;

            FocusVisualStyle = null;

            SnapsToDevicePixels = true;
            // Nearest-neighbour scaling avoids blurring the device-pixel image if WPF has to scale
            // it.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);

            SetRenderSurface(RenderSurfaceFactory.CreateSurfaceForType(renderContextType, DefaultRenderContextType, _profiler));

            _commandBufferSurface = new CommandBufferSurface(CreateCommandBufferRenderContext);
       
            // Fallback path: no surface was produced for the requested or default type.
            if (RenderSurface == null)
            {
                // Factory for the bitmap-based context; with profiling on, it is wrapped by
                // ProfileTo so that every context it creates reports to _profiler.
                Func<System.Drawing.Bitmap, global::RenderSurface, BitmapRenderContext> fct = (bitmap, surface) => new BitmapRenderContext(bitmap, surface);
                if (UseProfiling) fct = fct.ProfileTo(_profiler);
                SetRenderSurface(new global::RenderSurface(fct));
                // A bitmap surface cannot draw into a WinForms handle, so Loaded must build the
                // Canvas and Image path instead.
                UseWinFormsHost = false;
            }

            RenderSurface.ErrorCollector = ErrorCollector;
            _commandBufferSurface.ErrorCollector = ErrorCollector;

            // Loaded can fire more than once, and each time it re-initializes the surface;
            // Unloaded de-initializes it.
            Loaded += OnRenderControlLoaded;
            Unloaded += OnRenderViewControlUnloaded;

            SizeChanged += OnSizeChanged;

            // Manipulation and focus are enabled so the control can get touch manipulation and
            // keyboard focus, which OnMouseDown requests with Focus().
            IsManipulationEnabled = true;
            Focusable = true;
        }

        /// <summary>
        /// Each access returns a new lambda that builds a CommandBufferRenderContext for a given
        /// size; the constructor passes it to CommandBufferSurface and CreateCommandBuffer calls it
        /// once per frame.
        /// </summary>
        private Func<System.Drawing.Size, CommandBufferSurface, CommandBufferRenderContext> CreateCommandBufferRenderContext => (size, commandBufferSurface) => new CommandBufferRenderContext(size, commandBufferSurface);

        protected IRenderSurface RenderSurface => _renderSurface;

        private void SetRenderSurface(IRenderSurface renderSurface) => _renderSurface = renderSurface;

        #endregion

        #region Props
        /// <summary>
        /// Width in device pixels, truncated: an ActualWidth of 401 at a scale of 1.25 gives
        /// 501.25, so 501.
        /// </summary>
        public int CanvasWidth => (int) (ActualWidth * _dpi.Width);

        /// <summary>
        /// Height in device pixels, truncated in the same way as CanvasWidth.
        /// </summary>
        public int CanvasHeight => (int) (ActualHeight * _dpi.Height);

        /// <summary>
        /// Every assignment of true creates a new Profiler and watcher; false drops both. Surfaces
        /// created earlier keep whatever profiler they were given.
        /// </summary>
        public bool UseProfiling
        {
            get => _useProfiling;

            set
            {
                _useProfiling = value;

                if (_useProfiling)
                {
                    _profiler = new Profiler();
                    AttachTestingWatcher(new RenderControlWatcher(_profiler));
                }
                else
                {
                    _profiler = null;
                    AttachTestingWatcher(null);
                }
            }
        }

        /// <summary>
        /// Only has an effect before the first Loaded, because that is when the host or Image
        /// content is built.
        /// </summary>
        public bool UseWinFormsHost
        {
            get => _useWinFormsHost;

            set => _useWinFormsHost = value;
        }

        public ExceptionCollector ErrorCollector => _errorCollector;
        #endregion

        #region Methods
        /// <summary>
        /// Final teardown: it unhooks the lifecycle handlers first so that a later Loaded cannot
        /// re-initialize the surface, clears isReady so no new frame starts, then waits for any
        /// running frame before it de-initializes and drops the surface.
        /// </summary>
        public void DeInit()
        {
            Loaded -= OnRenderControlLoaded;
            Unloaded -= OnRenderViewControlUnloaded;

            SizeChanged -= OnSizeChanged;

            isReady = false;

            // Blocks until a running Invalidate calls Set in its finally; returns at once when no
            // frame is being drawn.
            _renderReady.WaitOne();

            RenderSurface?.DeInit();

            // After this, RenderSurfaceName reports "N/A".
            _renderSurface = null;
        }
        #endregion


        #region Events
        /// <summary>
        /// Builds the content the first time and then, through the finally block, always
        /// initializes the surface, marks the control ready and draws a frame, including on later
        /// loads that return early because Content already exists.
        /// </summary>
        private void OnRenderControlLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The DPI scale must be current before the surface is initialized with it in the
                // finally block.
                UpdateDpiScale();

                // The control can be loaded several times, so only create the controls the first time and keep current controls around
                if (Content != null)
                    return;

                #region Create WinFormsHost

                // Setting Content here stops later Loaded events from building the content again.
                Content = new Grid();

                var grid = (Grid)Content;

                if (UseWinFormsHost)
                {
                    // Any earlier WinForms control is unhooked from every handler and disposed,
                    // together with its host, before new ones replace it.
                    if (_winFormsControl != null)
                    {
                        _winFormsControl.Resize -= RaiseResize;
                        _winFormsControl.MouseLeave -= RaiseMouseLeave;
                        _winFormsControl.MouseEnter -= RaiseMouseEnter;
                        _winFormsControl.MouseDown -= RenderControlOnMouseDown;
                        _winFormsControl.MouseUp -= RenderControlOnMouseUp;
                        _winFormsControl.MouseMove -= RenderControlOnMouseMove;
                        _winFormsControl.MouseClick -= RenderControlOnMouseClick;
                        _winFormsControl.MouseDoubleClick -= RenderControlOnMouseDoubleClick;
                        _winFormsControl.MouseWheel -= RenderControlOnMouseWheel;

                        _winFormsControl.Paint -= TestXOnPaint;

                        _winFormsControl.Dispose();
                        _windowsFormsHost.Dispose();
                    }

                    // Create a new WinFormsHost
                    _windowsFormsHost = new System.Windows.Forms.Integration.WindowsFormsHost();

                    // WinForms mouse events are forwarded straight to the same event fields that
                    // the WPF overrides use.
                    _winFormsControl = new WinFormsControl();

                    _winFormsControl.Resize += RaiseResize;
                    _winFormsControl.MouseLeave += RaiseMouseLeave;
                    _winFormsControl.MouseEnter += RaiseMouseEnter;
                    _winFormsControl.MouseDown += RenderControlOnMouseDown;
                    _winFormsControl.MouseUp += RenderControlOnMouseUp;
                    _winFormsControl.MouseMove += RenderControlOnMouseMove;
                    _winFormsControl.MouseClick += RenderControlOnMouseClick;
                    _winFormsControl.MouseDoubleClick += RenderControlOnMouseDoubleClick;
                    _winFormsControl.MouseWheel += RenderControlOnMouseWheel;

                    // WinForms paint requests become Invalidate calls, so the surface is redrawn
                    // when the child window is repainted.
                    _winFormsControl.Paint += TestXOnPaint;

                    _windowsFormsHost.Child = _winFormsControl; // Give the HostControl to the WinForms host

                    grid.Children.Add(_windowsFormsHost);  // Add WinFormHost to the grid

                    // Layout is forced so the host is in the visual tree before the child's Handle
                    // is read.
                    grid.UpdateLayout();

                    // The surface learns the native window it draws into; this has to happen
                    // before Initialize in the finally block.
                    RenderSurface.SetWindowsFormsHandle(_winFormsControl.Handle);
                }

                #endregion

                else
                {
                    #region Create WPF-canvas & Image

                    // Create a canvas holding the rendered image
                    var canvas = new Canvas();
                    // The Canvas places the Image at (0,0) without stretching it, so one bitmap
                    // pixel maps to one device pixel.
                    grid.Children.Add(canvas);
                    canvas.UpdateLayout();

                    // Stretch.None together with NearestNeighbor scaling shows the surface's
                    // bitmap at its native size; OnRender(DrawingContext) passes this Image to the
                    // surface.
                    _wpfImage = new Image { Name = "_realTimeImage", Stretch = Stretch.None, SnapsToDevicePixels = true };

                    Canvas.SetLeft(_wpfImage, 0);
                    Canvas.SetTop(_wpfImage, 0);
                    RenderOptions.SetBitmapScalingMode(_wpfImage, BitmapScalingMode.NearestNeighbor);
                    canvas.Children.Add(_wpfImage);

                    #endregion
                }
            }
            finally {
                // Runs even if building the content threw, so the surface is always initialized
                // with the current DPI scale.
                RenderSurface.Initialize(this, _dpi.Width, _dpi.Height);

                // The command buffer measures and records text with the same renderer as the real
                // surface.
                _commandBufferSurface.TextRenderer = RenderSurface.TextRenderer;

                // Set only after initialization, so Invalidate cannot draw into a surface that is
                // not ready yet.
                isReady = true;

                Invalidate();
            }
        }

        /// <summary>
        /// Paint handler of the WinForms child.
        /// </summary>
        private void TestXOnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Force the OnRender method to be called, since it is not otherwise.
            this.Invalidate();
        }


        /// <summary>
        /// De-initializes the surface but keeps it and the content, so the next Loaded can
        /// initialize the same surface again.
        /// </summary>
        private void OnRenderViewControlUnloaded(object sender, RoutedEventArgs e)
        {
            // isReady is cleared after the surface is de-initialized, and this does not wait on
            // _renderReady the way DeInit does.
            RenderSurface?.DeInit();

            isReady = false;
        }

        /// <summary>
        /// Resize subscribers get the WPF control as sender and the SizeChangedEventArgs; a new
        /// frame is then drawn at the new canvas size.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateDpiScale();

            RaiseResize(this, e);

            Invalidate();
        }
        #endregion

        #region Mouse

        // Get mouse pos in render buffer coordinates
        private Point GetMousePosition(MouseEventArgs e)
        {
            // A null argument falls back to the current pointer position relative to this control.
            var mousePos = e == null ? Mouse.GetPosition(this) : e.GetPosition(this);
            // Example: WPF position (100, 40) at a scale of 1.5 gives (150, 60) in the render
            // buffer.
            mousePos = new Point(mousePos.X * _dpi.Width, mousePos.Y * _dpi.Height);

            return mousePos;
        }

        #region MouseEvents
        /// <summary>
        /// Every event below uses the same lock-free accessors: read the current delegate, build
        /// the combined or reduced list, and install it with Interlocked.CompareExchange only if
        /// the field still holds the value that was read; otherwise retry with the newer value.
        /// Subscribing and unsubscribing from several threads therefore never loses a change. This
        /// handler is only called by OnMouseUp, for a right-button release when no WPF ContextMenu
        /// is set.
        /// </summary>
        public event RenderControlMouseEventHandler RenderControlShowContextMenu
        {
            add
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlShowContextMenuField;

                do
                {
                    prevHandler = curHandler;
                    // Delegate.Combine with a null list returns the new handler on its own.
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlShowContextMenuField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlShowContextMenuField;

                do
                {
                    prevHandler = curHandler;
                    // Delegate.Remove returns the list unchanged when the handler is not in it,
                    // and null when the last handler is removed.
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlShowContextMenuField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Raised by OnSizeChanged and by the WinForms child's Resize event, so in host mode
        /// subscribers can see both, with different senders.
        /// </summary>
        public event EventHandler RenderControlResize
        {
            add
            {
                EventHandler prevHandler;
                EventHandler curHandler = RenderControlResizeField;

                do
                {
                    prevHandler = curHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlResizeField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                EventHandler prevHandler;
                EventHandler curHandler = RenderControlResizeField;

                do
                {
                    prevHandler = curHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlResizeField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Raised by OnMouseLeave with RenderControlMouseEventArgs and by the WinForms child with
        /// plain EventArgs, so subscribers must not assume the derived type.
        /// </summary>
        public event EventHandler RenderControlMouseLeave
        {
            add
            {
                EventHandler prevHandler;
                EventHandler curHandler = RenderControlMouseLeaveField;

                do
                {
                    prevHandler = curHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseLeaveField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                EventHandler prevHandler;
                EventHandler curHandler = RenderControlMouseLeaveField;

                do
                {
                    prevHandler = curHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseLeaveField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Raised on mouse enter in the same two ways as RenderControlMouseLeave.
        /// </summary>
        public event EventHandler RenderControlMouseEnter
        {
            add
            {
                EventHandler prevHandler;
                EventHandler curHandler = RenderControlMouseEnterField;

                do
                {
                    prevHandler = curHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseEnterField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                EventHandler prevHandler;
                EventHandler curHandler = RenderControlMouseEnterField;

                do
                {
                    prevHandler = curHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseEnterField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Raised by OnMouseDown with DPI-scaled positions and by the WinForms child with its own
        /// client pixel positions.
        /// </summary>
        public event RenderControlMouseEventHandler RenderControlMouseDown
        {
            add
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseDownField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseDownField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseDownField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseDownField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Raised by OnMouseUp, which also raises RenderControlMouseClick with the same args, and
        /// by the WinForms child.
        /// </summary>
        public event RenderControlMouseEventHandler RenderControlMouseUp
        {
            add
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseUpField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseUpField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseUpField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseUpField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Raised by OnMouseMove only when the position changes, and by every WinForms MouseMove.
        /// </summary>
        public event RenderControlMouseEventHandler RenderControlMouseMove
        {
            add
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseMoveField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseMoveField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseMoveField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseMoveField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// On the WPF path this fires on every button release that is not already handled, right
        /// after MouseUp; on the WinForms path it fires on the child's MouseClick.
        /// </summary>
        public event RenderControlMouseEventHandler RenderControlMouseClick
        {
            add
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseClickField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseClickField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseClickField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseClickField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Raised by OnMouseDoubleClick and by the WinForms child's MouseDoubleClick.
        /// </summary>
        public event RenderControlMouseEventHandler RenderControlMouseDoubleClick
        {
            add
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseDoubleClickField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseDoubleClickField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseDoubleClickField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseDoubleClickField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Raised by OnMouseWheel and the WinForms child; the wheel delta travels in the event
        /// args.
        /// </summary>
        public event RenderControlMouseEventHandler RenderControlMouseWheel
        {
            add
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseWheelField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseWheelField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                RenderControlMouseEventHandler prevHandler;
                RenderControlMouseEventHandler curHandler = RenderControlMouseWheelField;

                do
                {
                    prevHandler = curHandler;
                    RenderControlMouseEventHandler newHandler = (RenderControlMouseEventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref RenderControlMouseWheelField, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Like the other WPF overrides, this lets base and class handlers go first, forwards only
        /// unhandled events, and then marks them handled so they do not bubble on.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            if (e.Handled)
                return;

            RenderControlMouseEventArgs args = GenerateMouseEvent(e);

            RaiseMouseWheel(this, args);

            e.Handled = true;
        }

        /// <summary>
        /// The position is captured twice: _lastMousePosition for every press, and
        /// _lastClickPosition only for presses this control handles.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            _lastMousePosition = GetMousePosition(e);

            base.OnMouseDown(e);

            if (e.Handled)
                return;

            Focus();
            // Capturing the mouse makes the matching button-up arrive here even when the pointer
            // has left the control; OnMouseUp releases it.
            CaptureMouse();

            _lastClickPosition = GetMousePosition(e);

            RenderControlMouseEventArgs args = GenerateMouseEvent(e);

            RaiseMouseDown(this, args);

            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.Handled)
                return;

            Point newMousePos = GetMousePosition(e);

            // If Compare reports that both coordinates match the last move, the event is dropped
            // without raising anything.
            if (newMousePos.X.Compare(_lastMouseMovePosition.X) && newMousePos.Y.Compare(_lastMouseMovePosition.Y))
                return;

            // The first move after construction only seeds the last position; nothing is raised
            // for it.
            if (_lastMouseMovePosition.X < 0 && _lastMouseMovePosition.Y < 0)
            {
                _lastMouseMovePosition.X = newMousePos.X;
                _lastMouseMovePosition.Y = newMousePos.Y;
                return;
            }

            _lastMouseMovePosition.X = newMousePos.X;
            _lastMouseMovePosition.Y = newMousePos.Y;

            RenderControlMouseEventArgs args = GenerateMouseEvent(e);
            RaiseMouseMove(this, args);
            e.Handled = true;
        }

        /// <summary>
        /// After raising MouseUp and Click, the right button opens the WPF ContextMenu when one is
        /// set, and any other button closes it. Without a ContextMenu, a right-button release that
        /// neither WPF nor a subscriber handled goes to RenderControlShowContextMenu.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Handled)
                return;

            // Ends the capture taken in OnMouseDown.
            ReleaseMouseCapture();

            RenderControlMouseEventArgs args = GenerateMouseEvent(e);

            RaiseMouseUp(this, args);
            RaiseMouseClick(this, args);

            if (ContextMenu != null)
            {
                if (e.ChangedButton == MouseButton.Right)
                {
                    // The menu shares the control's DataContext so its bindings resolve against
                    // the same data as the control.
                    ContextMenu.DataContext = DataContext;
                    ContextMenu.PlacementTarget = this;
                    ContextMenu.Visibility = Visibility.Visible;
                    ContextMenu.IsOpen = true;

                    return;
                }

                ContextMenu.Visibility = Visibility.Collapsed;
                ContextMenu.IsOpen = false;

                // This path returns without setting e.Handled, so the WPF event continues to
                // route.
                return;
            }
            else if (RenderControlShowContextMenuField != null && !e.Handled && !args.Handled)
            {
                if (e.ChangedButton == MouseButton.Right)
                {
                    // This path also leaves e.Handled unset.
                    RenderControlShowContextMenuField?.Invoke(this, args);
                    return;
                }
            }

            e.Handled = true;

        }

        /// <summary>
        /// Unlike the button overrides, this passes RenderControlMouseEventArgs through the
        /// EventHandler-typed enter event.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (e.Handled)
                return;

            var args = GenerateMouseEvent(e);
            RaiseMouseEnter(this, args);
            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (e.Handled)
                return;

            var args = GenerateMouseEvent(e);
            RaiseMouseLeave(this, args);
            e.Handled = true;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            if (e.Handled)
                return;

            RenderControlMouseEventArgs args = GenerateMouseEvent(e);

            RaiseMouseDoubleClick(this, args);
            e.Handled = true;
        }

        #region Internal
        /// <summary>
        /// The Raise methods read the event field once through ?. and invoke it, so a null list (no
        /// subscribers) is skipped.
        /// </summary>
        internal void RaiseResize(object sender, EventArgs e)
        {
            RenderControlResizeField?.Invoke(sender, e);
        }

        internal void RaiseMouseLeave(object sender, EventArgs e)
        {
            RenderControlMouseLeaveField?.Invoke(sender, e);
        }

        internal void RaiseMouseEnter(object sender, EventArgs e)
        {
            RenderControlMouseEnterField?.Invoke(sender, e);
        }

        internal void RaiseMouseDown(object sender, RenderControlMouseEventArgs e)
        {
            RenderControlMouseDownField?.Invoke(sender, e);
        }

        internal void RaiseMouseUp(object sender, RenderControlMouseEventArgs e)
        {
            RenderControlMouseUpField?.Invoke(sender, e);
        }

        internal void RaiseMouseMove(object sender, RenderControlMouseEventArgs e)
        {
            RenderControlMouseMoveField?.Invoke(sender, e);
        }

        internal void RaiseMouseClick(object sender, RenderControlMouseEventArgs e)
        {
            RenderControlMouseClickField?.Invoke(sender, e);
        }

        internal void RaiseMouseDoubleClick(object sender, RenderControlMouseEventArgs e)
        {
            RenderControlMouseDoubleClickField?.Invoke(sender, e);
        }

        internal void RaiseMouseWheel(object sender, RenderControlMouseEventArgs e)
        {
            RenderControlMouseWheelField?.Invoke(sender, e);
        }
        #endregion

        #region WinForms
        /// <summary>
        /// The WinForms handlers below do not check or set any Handled flag; every child event is
        /// forwarded.
        /// </summary>
        private void RenderControlOnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            RenderControlMouseDownField?.Invoke(sender, GenerateMouseEvent(e));
        }

        private void RenderControlOnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            RenderControlMouseUpField?.Invoke(sender, GenerateMouseEvent(e));
        }

        private void RenderControlOnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            RenderControlMouseMoveField?.Invoke(sender, GenerateMouseEvent(e));
        }

        private void RenderControlOnMouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            RenderControlMouseClickField?.Invoke(sender, GenerateMouseEvent(e));
        }

        private void RenderControlOnMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            RenderControlMouseDoubleClickField?.Invoke(sender, GenerateMouseEvent(e));
        }

        private void RenderControlOnMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            RenderControlMouseWheelField?.Invoke(sender, GenerateMouseEvent(e));
        }
        #endregion

        // WPF to args
        private RenderControlMouseEventArgs GenerateMouseEvent(MouseButtonEventArgs e)
        {
            // ChangedButton is mapped with ToMouseButtons and ClickCount is taken from WPF; the
            // wheel delta is 0 for button events.
            var mb = e.ChangedButton.ToMouseButtons();
            var clicks = e.ClickCount;
            // The position comes from this event, in truncated device pixels.
            var position = GetMousePosition(e);
            return new RenderControlMouseEventArgs(mb, clicks, (int)position.X, (int)position.Y, 0, GetKeyModifiers());
        }

        /// <summary>
        /// Wheel events carry no button and no click count; only the delta and the position.
        /// </summary>
        private RenderControlMouseEventArgs GenerateMouseEvent(MouseWheelEventArgs e)
        {
            var position = GetMousePosition(e);
            return new RenderControlMouseEventArgs(0, 0, (int)position.X, (int)position.Y, e.Delta, GetKeyModifiers());
        }

        /// <summary>
        /// Used for moves and enter or leave events, which have no button, clicks or delta.
        /// </summary>
        private RenderControlMouseEventArgs GenerateMouseEvent(MouseEventArgs e)
        {
            var position = GetMousePosition(e);
            return new RenderControlMouseEventArgs(0, 0, (int)position.X, (int)position.Y, 0, GetKeyModifiers());
        }

        // Alt, Control and Shift have the same bit values in WPF ModifierKeys and
        // RenderControlKeyModifiers.
        private static RenderControlKeyModifiers GetKeyModifiers()
            => (RenderControlKeyModifiers)(Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift));

        /// <summary>
        /// WinForms coordinates are already in the child's client pixels, so no DPI scaling is
        /// applied here, unlike the WPF overloads. The modifiers are still read from the WPF
        /// Keyboard.
        /// </summary>
        private RenderControlMouseEventArgs GenerateMouseEvent(System.Windows.Forms.MouseEventArgs e)
        {
            var mb = e.Button.ToMouseButtons();
            var clicks = e.Clicks;
            return new RenderControlMouseEventArgs(mb, clicks, e.X, e.Y, e.Delta, GetKeyModifiers());
        }

        /// <summary>
        /// Read at the start of each Invalidate: true means record and then replay, false means
        /// draw subscribers straight into the surface context.
        /// </summary>
        public bool RenderWithCommandBuffer
        {
            get => _renderWithCommandBuffer;

            set => _renderWithCommandBuffer = value;
        }

        /// <summary>
        /// Moving averages of per-frame timings in microseconds, filled by CreateCommandBuffer and
        /// RenderToSurface.
        /// </summary>
        public RenderControlCounters Counters => _counters;

        #endregion
        #endregion

        #region Rendering
        /// <summary>
        /// Uses the same compare-and-swap accessors as the mouse events; subscribers are called
        /// from OnRender(RenderContext) once per frame.
        /// </summary>
        public event Action<RenderContext> Render
        {
            add
            {
                Action<RenderContext> prevHandler;
                Action<RenderContext> curHandler = _render;

                do
                {
                    prevHandler = curHandler;
                    var newHandler = (Action<RenderContext>)Delegate.Combine(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref _render, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove
            {
                Action<RenderContext> prevHandler;
                Action<RenderContext> curHandler = _render;

                do
                {
                    prevHandler = curHandler;
                    var newHandler = (Action<RenderContext>)Delegate.Remove(prevHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref _render, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Draws one frame synchronously on the calling thread. It returns early when the control
        /// is not ready, invisible, has no area, or a frame is already being drawn. Any exception
        /// resets the surface instead of propagating.
        /// </summary>
        public void Invalidate()
        {
            if (!isReady || !IsVisible)
                return;

            // A zero-sized control would ask for a zero-sized canvas, so nothing is drawn.
            if (ActualWidth <= 0 || ActualHeight <= 0)
                return;

            // Skip overlapping renders
            if (System.Threading.Interlocked.CompareExchange(ref _rendering, 1, 0) == 1)
                return;

            try
            {
                // From here until the finally block, DeInit waits rather than tearing the surface
                // down mid-frame.
                _renderReady.Reset();

                // Checked again after claiming _rendering, because Unloaded or DeInit may have
                // cleared the flag after the first check.
                if (!isReady)
                    return;

                if (RenderWithCommandBuffer)
                {
                    // A size change resets the surface before recording, so the replay targets a
                    // surface at the new canvas size.
                    if (!RenderSurface.Size.Equals(new System.Drawing.Size(CanvasWidth, CanvasHeight)))
                        RenderSurface.Reset();

                    // Recording happens completely before the surface's BeginRender, so
                    // subscribers never draw directly into the surface in this mode.
                    CommandBufferRenderContext commandBufferRenderContext = CreateCommandBuffer();

                    RenderToSurface(commandBufferRenderContext);
                }
                else
                {
                    RenderToSurface(null);
                }
            }
            catch (RenderException exc)
            {
                // A RenderException is logged at debug level only; any other exception is logged
                // as an error. Both paths then reset the surface.
                LoggerHelper.LogDebug(this, "Exception in RenderLoop: " + exc.Message);

                // Inform the surface to reset (in case it has had a device lost)
                RenderSurface.Reset();
            }
            catch (Exception exp)
            {
                LoggerHelper.LogError(this, "Unknown Exception in RenderLoop", exp);

                // Inform the surface to reset (in case it has had a device lost)
                RenderSurface.Reset();
            }
            finally
            {
                // Signaled before _rendering is cleared, so a waiting DeInit can go on while the
                // next Invalidate may already claim the flag.
                _renderReady.Set();
                _rendering = 0;
            }
        }

        /// <summary>
        /// WPF's own render pass: it refreshes the DPI scale and lets the surface present its image
        /// through _wpfImage. It does nothing in the designer, before the control is ready, or when
        /// the WinForms host is in use.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            UpdateDpiScale();

            if (DesignerProperties.GetIsInDesignMode(this) || !isReady || _wpfImage == null)
                return;

            RenderSurface.WpfOnRender(_wpfImage, _dpi);
        }

        /// <summary>
        /// Subscribers are skipped for a null or invalid context; their exceptions are logged here
        /// and not rethrown, so a failing subscriber does not trigger the surface reset in
        /// Invalidate.
        /// </summary>
        protected virtual void OnRender(RenderContext renderContext)
        {
            if (renderContext == null || !renderContext.IsValid)
                return;

            try
            {
                _render?.Invoke(renderContext);
            }
            catch (Exception exp)
            {
                LoggerHelper.LogError(this, "Error in Render", exp);
            }
        }

        /// <summary>
        /// Records one frame: a fresh CommandBufferRenderContext at canvas size runs the
        /// subscribers through RenderDirect. EndRender and the timing in the finally block run even
        /// if recording throws, and the exception then reaches Invalidate.
        /// </summary>
        private CommandBufferRenderContext CreateCommandBuffer()
        {
            if (!isReady)
                throw new InvalidOperationException("Cannot create CommandBuffer - the RenderContext control is not loaded");

            var watch = System.Diagnostics.Stopwatch.StartNew();

            var commandBufferRenderContext = CreateCommandBufferRenderContext(new System.Drawing.Size(CanvasWidth, CanvasHeight), _commandBufferSurface);
            
            try
            {
                commandBufferRenderContext.BeginRender();

                RenderDirect(commandBufferRenderContext);
            }
            finally
            {
                commandBufferRenderContext.EndRender();

                watch.Stop();

                // Stored in microseconds: 2.5 ms becomes 2500.
                Counters.CommandBufferRenderTime.Update((int)(watch.Elapsed.TotalMilliseconds * 1000));
            }

            return commandBufferRenderContext;
        }

        /// <summary>
        /// Opens the surface at the current canvas size, draws or replays into it, and always
        /// closes it. EndRender can receive null if BeginRender threw. The timing is only recorded
        /// when no exception escapes.
        /// </summary>
        private void RenderToSurface(CommandBufferRenderContext commandBufferRenderContext)
        {
            RenderContext renderContext = null;

            var watch = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                renderContext = RenderSurface.BeginRender(CanvasWidth, CanvasHeight);

                DoRenderContext(renderContext, commandBufferRenderContext);
            }
            finally
            {
                RenderSurface.EndRender(renderContext);
            }
            watch.Stop();

            Counters.RenderSurfaceTime.Update((int)(watch.Elapsed.TotalMilliseconds * 1000));
        }

        /// <summary>
        /// With a command buffer, the recorded commands are replayed into the surface context;
        /// without one, subscribers draw directly. The testing watcher brackets the frame: it is
        /// reset before drawing and draws its overlay afterwards.
        /// </summary>
        private void DoRenderContext(RenderContext renderContext, CommandBufferRenderContext commandBufferRenderContext = null)
        {
            TestingWatcher?.OnRenderReset(renderContext);

            if (commandBufferRenderContext == null)
                RenderDirect(renderContext);
            else
                commandBufferRenderContext.Render(renderContext);

            if (_profiler != null)
            {
                // The counters hold microseconds and are divided by 1000 for display in
                // milliseconds with four decimals: an average of 2500 gives "2.5000".
                _profiler.CustomCounters["CommandBufferRenderTime_Avg"] =
                    (Counters.CommandBufferRenderTime.GetAverage() / 1000.0).ToString("N4");
                _profiler.CustomCounters["CommandBufferRenderTime_Max"] =
                    (Counters.CommandBufferRenderTime.GetMax() / 1000.0).ToString("N4");

                _profiler.CustomCounters["RenderSurfaceTime_Avg"] =
                    (Counters.RenderSurfaceTime.GetAverage() / 1000.0).ToString("N4");
                _profiler.CustomCounters["RenderSurfaceTime_Max"] =
                    (Counters.RenderSurfaceTime.GetMax() / 1000.0).ToString("N4");
            }

            TestingWatcher?.Draw(renderContext, _dpi, true);
        }

        /// <summary>
        /// Shared by both modes: it gets either the recording context or the surface context. A
        /// null context throws, while a control that is not ready or not visible simply draws
        /// nothing.
        /// </summary>
        private void RenderDirect(RenderContext e)
        {
            if (e == null)
                throw new System.ArgumentNullException("RenderContext");

            if (!isReady || !IsVisible)
                return;

            // The control's minimum anti-aliasing font size is applied to each context before
            // subscribers draw into it.
            e.SetFontAntiAliasingMinSize(FontAntiAliasingMinSize);

            OnRender(e);
        }
        #endregion

        #region Utils
        /// <summary>
        /// Reads the device transform's X and Y scale factors, for example 1.25 at 120 DPI. Before
        /// the control is connected to a presentation source it falls back to 1:1, so sizes and
        /// mouse positions then equal WPF units.
        /// </summary>
        private void UpdateDpiScale()
        {
            Size dpiScale;

            PresentationSource source = PresentationSource.FromVisual(this);

            if (source == null || source.CompositionTarget == null)
            {
                dpiScale = new Size(1, 1);
            }
            else
            {
                dpiScale = new Size(source.CompositionTarget.TransformToDevice.M11, source.CompositionTarget.TransformToDevice.M22);
            }

            _dpi = dpiScale;
        }
        #endregion

        #region Watcher
        /// <summary>
        /// Non-null only while UseProfiling is true; DoRenderContext calls it at the start and at
        /// the end of each frame.
        /// </summary>
        public RenderControlWatcher TestingWatcher => _testingWatcher;

        private void AttachTestingWatcher(RenderControlWatcher watcher)
        {
            _testingWatcher = watcher;
        }
        #endregion

        #region RenderSurface

        public string RenderSurfaceName
        {
            get
            {
                // Reports "N/A" once DeInit has dropped the surface.
                if (RenderSurface == null)
                    return "N/A";

                return RenderSurface.Name;
            }
        }

        #endregion

        /// <summary>
        /// In host mode, focus goes to the WinForms child, which is the window that receives the
        /// input; otherwise to the WPF control.
        /// </summary>
        public void SetFocus()
        {
            if (_winFormsControl != null)
            {
                _winFormsControl.Focus();
                return;
            }

            this.Focus();
        }

        /// <summary>
        /// The last cursor requested through SetCursor; it starts as Arrow, so an early
        /// SetCursor(Arrow) does nothing.
        /// </summary>
        private StdCursor _cursor = StdCursor.Arrow;

        /// <summary>
        /// Skips repeated requests for the same cursor, so per-frame calls do not reassign Cursor.
        /// </summary>
        public void SetCursor(StdCursor cursor)
        {
            if (_cursor == cursor)
                return;
            _cursor = cursor;
            ApplyCursor(cursor);
        }

        /// <summary>
        /// Converts the cursor with ToWPFCursor and assigns it only when it differs from the
        /// current one. It does not update _cursor, so calling it directly bypasses the cache in
        /// SetCursor.
        /// </summary>
        internal void ApplyCursor(StdCursor cursor)
        {
            var wpfCursor = cursor.ToWPFCursor();

            if (Cursor != wpfCursor)
                Cursor = wpfCursor;
        }

        /// <summary>
        /// Each moving average uses a five-second window; the values fed in are microseconds per
        /// frame.
        /// </summary>
        public class RenderControlCounters
        {
            private readonly Utils.Common.Network.MovingAverage _renderSurfaceTime = new Utils.Common.Network.MovingAverage(TimeSpan.FromSeconds(5));
            private readonly Utils.Common.Network.MovingAverage _commandBufferRenderTime = new Utils.Common.Network.MovingAverage(TimeSpan.FromSeconds(5));

            public Utils.Common.Network.MovingAverage RenderSurfaceTime => _renderSurfaceTime;

            public Utils.Common.Network.MovingAverage CommandBufferRenderTime => _commandBufferRenderTime;
        }

        /// <summary>
        /// Child window for the WinForms host path. UserPaint, Opaque and AllPaintingInWmPaint make
        /// the control do all of its painting in WM_PAINT without the system erasing the background
        /// first, and its Paint event makes RenderControl redraw.
        /// </summary>
        public class WinFormsControl : System.Windows.Forms.UserControl
        {
            public WinFormsControl()
            {
                SetStyle(System.Windows.Forms.ControlStyles.UserPaint
                  | System.Windows.Forms.ControlStyles.Opaque
                  | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
                UpdateStyles();
            }

            /// <summary>
            /// Outside the designer the background is never painted, so the surface's frame is not
            /// overwritten before each paint.
            /// </summary>
            protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
            {
                // Prevent painting background, to avoid flickering
                if (DesignMode)
                    base.OnPaintBackground(pevent);
            }
        }
    }
}
