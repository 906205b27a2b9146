/*
 * Gives a WPF window a templated chrome: title bar, caption buttons, icon and eight resize strips
 * that drive moving, maximizing, closing and native edge resizing. OnApplyTemplate wires the
 * template parts to handlers, and OnSourceInitialized stores the HwndSource used for resizing and
 * applies any saved Win32 placement. Load and Save move bounds, state, topmost, placement and an
 * optional derived-window settings object to and from StyledWindowSettings. When Load is called
 * before the window is shown, a saved maximized state is deferred until the handle exists. The
 * window also acts as a logger source with a parent, children and a change event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using Utils.Common;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Logging;
using Utils.Common.Serialization;

namespace OBVENO.View
{
	/// <summary>
	/// Every part is fetched with GetTemplateChild plus an "as" cast and then null-checked, so a
	/// template without a part only loses that part's behavior.
	/// </summary>
	[TemplatePart(Name = "PART_BOTTOMRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_MINIMIZE", Type = typeof(Button))]
	[TemplatePart(Name = "PART_LEFTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_RIGHTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
	[TemplatePart(Name = "PART_BOTTOMRIGHTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_TOPRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_MAXIMIZE_RESTORE", Type = typeof(Button))]
	[TemplatePart(Name = "PART_TITLEBAR", Type = typeof(Border))]
	[TemplatePart(Name = "PART_TOPLEFTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_TOPMOST", Type = typeof(Button))]
	[TemplatePart(Name = "PART_BOTTOMLEFTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_TOPRIGHTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_ICON", Type = typeof(Viewbox))]
	[TemplatePart(Name = "PART_CLOSE", Type = typeof(Button))]
	public class StyledWindow : Window, ILoggerSource
	{
		#region Fields

		/// <summary>
		/// Other logger sources whose ParentLoggerSource setter has attached them under this
		/// window.
		/// </summary>
		private readonly SyncList<ILoggerSource> _childLoggerSources = new SyncList<ILoggerSource>();

		private bool _isDisposed;

		/// <summary>
		/// Stays null until OnSourceInitialized runs; the resize handler reads its Handle, so
		/// resizing only works after the window has a handle.
		/// </summary>
		private HwndSource _source;

		private Border _titleBarBorder;

		private Button _minPartButton;

		private Button _maxPartButton;

		/// <summary>
		/// Set when a title-bar drag begins while maximized, so the next mouse move restores the
		/// window under the cursor; cleared on the first move or on button up.
		/// </summary>
		private bool _isDragingWindowMaximized;

		/// <summary>
		/// Set by Load when the saved state is maximized; OnSourceInitialized consumes it once.
		/// </summary>
		private bool _isNeedToMaximizeWindowInSourceInitialized;

		#endregion Fields

		#region Current properties

		public bool IsDisposed
		{
			get => _isDisposed;
			set => _isDisposed = value;
		}

		#endregion

		#region AdditionalContent

		public object AdditionalContent
		{
			get => GetValue(AdditionalContentProperty);
			set => SetValue(AdditionalContentProperty, value);
		}

		public static readonly DependencyProperty AdditionalContentProperty =
			DependencyProperty.Register("AdditionalContent", typeof(object), typeof(StyledWindow), new UIPropertyMetadata(null));

		#endregion

		#region CanMaximize

		/// <summary>
		/// Has no property callback of its own for resizing: MaximizeRestoreWindow reads it at
		/// click time, and changes re-run RefreshStyle for the caption buttons.
		/// </summary>
		public bool CanMaximize
		{
			get => (bool)GetValue(CanMaximizeProperty);
			set => SetValue(CanMaximizeProperty, value);
		}

		public static readonly DependencyProperty CanMaximizeProperty =
			DependencyProperty.Register("CanMaximize", typeof(bool), typeof(StyledWindow),
										new FrameworkPropertyMetadata(true, OnCanMaximizeChanged));

		private static void OnCanMaximizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((StyledWindow)d).RefreshStyle();
		}

		#endregion

		#region CanMinimize

		public bool CanMinimize
		{
			get => (bool)GetValue(CanMinimizeProperty);
			set => SetValue(CanMinimizeProperty, value);
		}

		public static readonly DependencyProperty CanMinimizeProperty =
			DependencyProperty.Register("CanMinimize", typeof(bool), typeof(StyledWindow),
										new FrameworkPropertyMetadata(true, OnCanMinimizeChanged));

		private static void OnCanMinimizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((StyledWindow)d).RefreshStyle();
		}

		#endregion

		#region CanResize

		/// <summary>
		/// Read on every resize, cursor and maximize action rather than through a change callback,
		/// so a new value takes effect on the next mouse event.
		/// </summary>
		public bool CanResize
		{
			get => (bool)GetValue(CanResizeProperty);
			set => SetValue(CanResizeProperty, value);
		}

		public static readonly DependencyProperty CanResizeProperty =
			DependencyProperty.Register("CanResize", typeof(bool), typeof(StyledWindow), new FrameworkPropertyMetadata(true));

		#endregion

		#region ShowTitle

		public bool ShowTitle
		{
			get => (bool)GetValue(ShowTitleProperty);
			set => SetValue(ShowTitleProperty, value);
		}

		public static readonly DependencyProperty ShowTitleProperty =
			DependencyProperty.Register("ShowTitle", typeof(bool), typeof(StyledWindow), new FrameworkPropertyMetadata(true));

		#endregion

		#region OuterBorderBrush

		public Brush OuterBorderBrush
		{
			get => (Brush)GetValue(OuterBorderBrushProperty);
			set => SetValue(OuterBorderBrushProperty, value);
		}

		public static readonly DependencyProperty OuterBorderBrushProperty =
			DependencyProperty.Register("OuterBorderBrush", typeof(Brush), typeof(StyledWindow), new UIPropertyMetadata(null));

		#endregion

		#region ShowOuterBorder

		public bool ShowOuterBorder
		{
			get => (bool)GetValue(ShowOuterBorderProperty);
			set => SetValue(ShowOuterBorderProperty, value);
		}

		public static readonly DependencyProperty ShowOuterBorderProperty =
			DependencyProperty.Register("ShowOuterBorder", typeof(bool), typeof(StyledWindow), new UIPropertyMetadata(false));

		#endregion

		#region IsOuterBorderActive

		public bool IsOuterBorderActive
		{
			get => (bool)GetValue(IsOuterBorderActiveProperty);
			set => SetValue(IsOuterBorderActiveProperty, value);
		}

		public static readonly DependencyProperty IsOuterBorderActiveProperty =
			DependencyProperty.Register("IsOuterBorderActive", typeof(bool), typeof(StyledWindow), new UIPropertyMetadata(false));

		#endregion

		#region TitleBackground

		public Brush TitleBackground
		{
			get => (Brush)GetValue(TitleBackgroundProperty);
			set => SetValue(TitleBackgroundProperty, value);
		}

		public static readonly DependencyProperty TitleBackgroundProperty =
			DependencyProperty.Register("TitleBackground", typeof(Brush), typeof(StyledWindow), new UIPropertyMetadata(null));

		#endregion

		#region ShowTopmost

		public bool ShowTopmost
		{
			get => (bool)GetValue(ShowTopmostProperty);
			set => SetValue(ShowTopmostProperty, value);
		}

		public static readonly DependencyProperty ShowTopmostProperty =
			DependencyProperty.Register("ShowTopmost", typeof(bool), typeof(StyledWindow), new UIPropertyMetadata(false));

		#endregion

		#region IconGeometry

		public Geometry IconGeometry
		{
			get => (Geometry)GetValue(IconGeometryProperty);
			set => SetValue(IconGeometryProperty, value);
		}

		public static readonly DependencyProperty IconGeometryProperty =
			DependencyProperty.Register("IconGeometry", typeof(Geometry), typeof(StyledWindow), new UIPropertyMetadata(null));

		#endregion

		#region WindowPosition

		/// <summary>
		/// Saved native placement that Load copies in; when present it replaces the plain
		/// Top/Left/Width/Height values and is applied in OnSourceInitialized.
		/// </summary>
		protected WindowPlacementPosition WindowPosition { get; set; }

		#endregion

		#region Ctors

		static StyledWindow()
		{
			// Makes the theme style keyed on StyledWindow (the template carrying the PART_ names)
			// the default. Derived windows inherit this key unless they override it.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(StyledWindow), new FrameworkPropertyMetadata(typeof(StyledWindow)));
		}

		public StyledWindow()
		{
			// Each instance gets a fresh LoggerId. Setting LoggerName here raises
			// LoggerSettingsChanged before anyone can have subscribed.
			LoggerName = GetType().Name;
			LoggerId = Guid.NewGuid();
		}

		#endregion

		#region Protected methods

		protected override void OnSourceInitialized(EventArgs e)
		{
			_source = (HwndSource)PresentationSource.FromVisual(this);
			base.OnSourceInitialized(e);
			if (WindowPosition != null)
			{
				var windowPlacement = WindowPosition.Placement;
				// SetWindowPlacement needs length to hold the struct size; flags are cleared so
				// stored flags are not replayed.
				windowPlacement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
				windowPlacement.flags = 0;
				// A window saved while minimized reopens in its normal state instead of reopening
				// minimized.
				windowPlacement.showCmd = windowPlacement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : windowPlacement.showCmd;

				var hwnd = new WindowInteropHelper(this).Handle;
				SetWindowPlacement(hwnd, ref windowPlacement);
			}

			// Maximizing only after the placement or bounds are applied means the window maximizes
			// from its restored position, and RestoreBounds holds those saved bounds.
			if (!_isNeedToMaximizeWindowInSourceInitialized)
				return;

			_isNeedToMaximizeWindowInSourceInitialized = false;
			WindowState = WindowState.Maximized;
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			// Preview runs before the resize strips' MouseMove, so the cursor is reset to an arrow
			// here and a strip under the mouse sets it back. While the button is held the cursor
			// is left alone during a drag.
			if (Mouse.LeftButton != MouseButtonState.Pressed)
				SetMouseCursor(ResizeEdge.None);

			base.OnPreviewMouseMove(e);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_titleBarBorder = GetTemplateChild("PART_TITLEBAR") as Border;
			if (_titleBarBorder != null)
			{
				_titleBarBorder.MouseLeftButtonDown += (e, args) =>
				{
					switch (args.ClickCount)
					{
						//drag window

						case 1:
							if (args.ButtonState == MouseButtonState.Pressed)
							{
								// Remembered so the following MouseMove can restore the window
								// before the drag continues.
								if (WindowState == WindowState.Maximized)
									_isDragingWindowMaximized = true;

								DragMove();
							}

							break;

						//dbl click max/restore
						case 2:
							MaximizeRestoreWindow();
							break;
					}
				};

				_titleBarBorder.MouseLeftButtonUp += (e, args) => { _isDragingWindowMaximized = false; };
				_titleBarBorder.MouseMove += (e, args) =>
				{
					{
						if (!_isDragingWindowMaximized)
							return;

						_isDragingWindowMaximized = false;
						// The restored window is centered horizontally on the cursor and then
						// clamped to the screen's working area. Example: restore width 800, cursor
						// at 1900, working area 0..1920: left = 1500, 1500 + 800 > 1920, so left
						// becomes 1120.
						var mx = this.PointToScreen(args.GetPosition(this)).X;
						var restoreBounds = RestoreBounds;
						var left = mx - restoreBounds.Width / 2;
						var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

						if (left + restoreBounds.Width > screen.WorkingArea.X + screen.WorkingArea.Width)
							left = screen.WorkingArea.X + screen.WorkingArea.Width - restoreBounds.Width;

						if (left < screen.WorkingArea.X)
							left = screen.WorkingArea.X;

						// Restores to normal first so the new Left and Top apply to the restored
						// window, which is pinned to the top edge.
						MaximizeRestoreWindow();
						Left = left;
						Top = 0;

						// Continues the drag on the restored window only if the button is still
						// down.
						if (args.LeftButton == MouseButtonState.Pressed)
							DragMove();
					}
				};
			}

			var iconViewbox = GetTemplateChild("PART_ICON") as Viewbox;
			if (iconViewbox != null)
				iconViewbox.MouseDown += SystemButtonIcon_MouseDown;

			// Both caption buttons are kept in fields so RefreshStyle can hide or show them later.
			_minPartButton = FindAndSetupButton("PART_MINIMIZE", (e, args) => WindowState = WindowState.Minimized);
			_maxPartButton = FindAndSetupButton("PART_MAXIMIZE_RESTORE", (e, args) => MaximizeRestoreWindow());
			FindAndSetupButton("PART_CLOSE", (e, args) =>
			{
				try
				{
					Close();
				}
				catch
				{
				}
			});
			FindAndSetupButton("PART_TOPMOST", (e, args) => Topmost = !Topmost);
			FindAndSetupResizePart("PART_BOTTOMRESIZE", ResizeEdge.Bottom);
			FindAndSetupResizePart("PART_BOTTOMRIGHTRESIZE", ResizeEdge.BottomRight);
			FindAndSetupResizePart("PART_RIGHTRESIZE", ResizeEdge.Right);
			FindAndSetupResizePart("PART_TOPRIGHTRESIZE", ResizeEdge.TopRight);
			FindAndSetupResizePart("PART_TOPRESIZE", ResizeEdge.Top);
			FindAndSetupResizePart("PART_TOPLEFTRESIZE", ResizeEdge.TopLeft);
			FindAndSetupResizePart("PART_LEFTRESIZE", ResizeEdge.Left);
			FindAndSetupResizePart("PART_BOTTOMLEFTRESIZE", ResizeEdge.BottomLeft);
			// Keeps MaxHeight in step with the screen the window is on.
			LocationChanged += OnWindowLocationChanged;
			// Runs after the buttons exist, because RefreshStyle calls made by property callbacks
			// before the template is applied find null fields and do nothing.
			RefreshStyle();
		}

		protected override void OnClosed(EventArgs e)
		{
			// Flagged before base.OnClosed, so Closed handlers already see the window as disposed.
			IsDisposed = true;
			base.OnClosed(e);
			LoggerHelper.DisposeLogger(this);
		}

		/// <summary>
		/// Call this before the window is shown: bounds, state and placement set here are applied
		/// when the handle is created.
		/// </summary>
		public void Load(StyledWindowSettings settings)
		{
			WindowStartupLocation = WindowStartupLocation.Manual;
			if (settings.WindowPosition != null)
				WindowPosition = settings.WindowPosition;
			else
			{
				Top = settings.Top;
				Left = settings.Left;
				Width = settings.Width;
				Height = settings.Height;
			}
			if (settings.WindowState == WindowState.Maximized)
			{
				_isNeedToMaximizeWindowInSourceInitialized = true;
				// A maximized state is stored as Normal now and turned into Maximized in
				// OnSourceInitialized.
				WindowState = WindowState.Normal;
			}
			else
				WindowState = settings.WindowState;
			Topmost = settings.Topmost;

			//settings
			if (!string.IsNullOrWhiteSpace(settings.Settings) && !string.IsNullOrWhiteSpace(settings.SettingsType))
			{
				// SettingsType is the assembly-qualified name written by Save. If it does not
				// resolve, the lookup is retried once with "Alpha" replaced by "OBVENO" in the
				// name, and the rewritten name is kept on the settings object. An unknown type
				// throws.
				var t = Type.GetType(settings.SettingsType, false);
				if (t == null)
				{
					settings.SettingsType = settings.SettingsType.Replace("Alpha", "OBVENO");
					t = Type.GetType(settings.SettingsType, false);
					if (t == null)
						throw new InvalidOperationException("StyledWindow. Load. Unknown type " + settings.SettingsType + ".");
				}
				// A null result is skipped silently, so LoadSettings only ever receives an object.
				var ss = settings.Settings.Deserialize<IStyledWindowSettings>(t, false);
				if (ss != null)
					LoadSettings(ss);
			}
		}

		/// <summary>
		/// Hook for derived windows to apply their own settings object from Load; the base does
		/// nothing.
		/// </summary>
		protected virtual void LoadSettings(IStyledWindowSettings settings)
		{
		}

		public StyledWindowSettings Save()
		{
			// True for both maximized and minimized, so either state saves RestoreBounds rather
			// than the current geometry.
			var windowMaximized = WindowState != WindowState.Normal;

			var result = new StyledWindowSettings
							 {
								 WindowType = GetType().GUID.ToString(),
								 Top = !windowMaximized ? Top : RestoreBounds.Top,
								 Left = !windowMaximized ? Left : RestoreBounds.Left,
								 Width = !windowMaximized ? Width : RestoreBounds.Width,
								 Height = !windowMaximized ? Height : RestoreBounds.Height,
								 WindowState = WindowState,
								 Topmost = Topmost,
								 // The placement Load hands to SetWindowPlacement; none while the window has no handle.
								 WindowPosition = GetWindowPlacement(new WindowInteropHelper(this).Handle, out var placement)
									 ? new WindowPlacementPosition { Placement = placement } : null,
							 };

			//Settings

			var settings = SaveSettings();
			// Windows without extra settings leave Settings and SettingsType unset, and Load then
			// skips that step.
			if (settings == null)
				return result;

			var settingsType = settings.GetType();
			result.SettingsType = settingsType.AssemblyQualifiedName;
			result.Settings = ((object)settings).Serialize(settingsType, false);

			return result;
		}

		/// <summary>
		/// Hook for derived windows to provide a settings object; its runtime type, not the
		/// interface, is what gets serialized.
		/// </summary>
		protected virtual IStyledWindowSettings SaveSettings()
		{
			return null;
		}

		#endregion Protected methods

		#region Private methods

		private void OnWindowLocationChanged(object sender, EventArgs e)
		{
			var presentationSource = PresentationSource.FromVisual(this);
			if (presentationSource == null || presentationSource.CompositionTarget == null)
				return;

			// M22 is the vertical device scale factor. It turns the working-area height in pixels
			// into WPF units; for example, 1040 px at 1.5 gives a MaxHeight of about 693.3.
			var dpicorrection = presentationSource.CompositionTarget.TransformToDevice.M22;

			var hwnd = new WindowInteropHelper(this).Handle;
			var currentScreen = System.Windows.Forms.Screen.FromHandle(hwnd);
			// Only the primary screen caps the height; on any other screen MaxHeight is unbounded.
			MaxHeight = currentScreen.Primary ? currentScreen.WorkingArea.Height / dpicorrection : double.PositiveInfinity;
		}

		/// <summary>
		/// Returns the button even when no handler is attached, or null if the template lacks the
		/// part.
		/// </summary>
		private Button FindAndSetupButton(String sPartName, RoutedEventHandler userHandler)
		{
			var btn = GetTemplateChild(sPartName) as Button;
			if (btn != null)
				btn.Click += userHandler;
			return btn;
		}

		private void FindAndSetupResizePart(String partName, ResizeEdge direction)
		{
			var part = GetTemplateChild(partName) as UIElement;
			if (part == null)
				return;

			// Each strip's lambda captures its own edge, so one pair of handlers serves all eight
			// parts.
			part.MouseDown += (e, args) => ResizableRectangle_MouseDown(args, direction);
			part.MouseMove += (e, args) => SetMouseCursor(direction);
			part.MouseLeave += OnMouseLeave;
		}

		private void ResizableRectangle_MouseDown(MouseButtonEventArgs e, ResizeEdge sizingDirection)
		{
			if (e.ChangedButton != MouseButton.Left)
				return;

			// Resizing is refused while maximized or minimized, and also when CanResize is false.
			if (WindowState != WindowState.Normal)
				return;

			if (!CanResize)
				return;

			// WM_SYSCOMMAND with SC_SIZE plus an edge code starts the system's own resize loop for
			// that edge. The ResizeEdge values follow the Win32 WMSZ_ edge codes, so renumbering
			// them would change which edge moves.
			SendMessage(_source.Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)sizingDirection), IntPtr.Zero);
		}

		private void SetMouseCursor(ResizeEdge gridType)
		{
			// With resizing off, every strip shows an arrow, so OnMouseLeave has nothing to undo.
			if (!CanResize)
			{
				Cursor = Cursors.Arrow;
				return;
			}
			switch (gridType)
			{
				case ResizeEdge.Left:
					Cursor = Cursors.SizeWE;
					break;

				case ResizeEdge.Right:
					Cursor = Cursors.SizeWE;
					break;

				case ResizeEdge.Top:
					Cursor = Cursors.SizeNS;
					break;

				// Diagonal corners share cursors: top-left and bottom-right use NWSE, and
				// top-right and bottom-left use NESW.
				case ResizeEdge.TopLeft:
					Cursor = Cursors.SizeNWSE;
					break;

				case ResizeEdge.TopRight:
					Cursor = Cursors.SizeNESW;
					break;

				case ResizeEdge.Bottom:
					Cursor = Cursors.SizeNS;
					break;

				case ResizeEdge.BottomLeft:
					Cursor = Cursors.SizeNESW;
					break;

				case ResizeEdge.BottomRight:
					Cursor = Cursors.SizeNWSE;
					break;

				default:
					Cursor = Cursors.Arrow;
					break;
			}
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			if (!CanResize)
				return;

			Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Does nothing unless both CanResize and CanMaximize are true, which covers the title
		/// double click, the title drag and the caption button.
		/// </summary>
		private void MaximizeRestoreWindow()
		{
			if (!CanResize)
				return;

			if (!CanMaximize)
				return;

			// Updates MaxHeight for the current screen before the state changes, so a maximized
			// window fits the working area of the primary screen.
			OnWindowLocationChanged(null, null);

			// Any state other than Normal, including Minimized, goes to Normal; only Normal goes
			// to Maximized.
			WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
		}

		private void RefreshStyle()
		{
			// The two caption buttons are shown or hidden together: both are collapsed only when
			// maximizing and minimizing are both disabled, and both stay visible if either is
			// allowed.
			var visibility = !CanMaximize && !CanMinimize ? Visibility.Collapsed : Visibility.Visible;
			if (_minPartButton != null)
				_minPartButton.Visibility = visibility;
			if (_maxPartButton != null)
				_maxPartButton.Visibility = visibility;
		}

		private void SystemButtonIcon_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
				return;

			// Only a left double click on the icon closes the window; single clicks are ignored.
			if (e.ClickCount != 2)
				return;
			Close();
		}

		/// <summary>
		/// None is what OnPreviewMouseMove passes to reset the cursor to an arrow; the other values
		/// are also sent to the system as edge codes.
		/// </summary>
		private enum ResizeEdge
		{
			None = 0,
			Left = 1,
			Right = 2,
			Top = 3,
			TopLeft = 4,
			TopRight = 5,
			Bottom = 6,
			BottomLeft = 7,
			BottomRight = 8
		}

		#endregion Private methods

		#region ILoggerSource Members

		private Guid _loggerId;
		private string _loggerName;
		private LoggingLevel _loggingLevel;
		private ILoggerSource _parentLoggerSource;

		[Browsable(false)]
		public Guid LoggerId
		{
			get => _loggerId;
			set => _loggerId = value;
		}

		[Browsable(false)]
		public string LoggerName
		{
			get => _loggerName;
			set
			{
				// Unchanged values raise no event, so subscribers only hear about real changes.
				if (_loggerName == value) return;
				_loggerName = value;
				RaiseLoggingSettingsChanged();
			}
		}

		[Browsable(false)]
		public LoggingLevel LoggingLevel
		{
			get => _loggingLevel;
			set
			{
				if (_loggingLevel == value) return;
				_loggingLevel = value;
				RaiseLoggingSettingsChanged();
			}
		}

		[Browsable(false)]
		public ILoggerSource ParentLoggerSource
		{
			get => _parentLoggerSource;
			set
			{
				// Without this check, setting the same parent again would remove and then re-add
				// this window in the parent's list.
				if (ReferenceEquals(_parentLoggerSource, value)) return;
				// Detaches from the old parent's children before attaching to the new one; null on
				// either side skips that step.
				_parentLoggerSource?.DoIf<ILoggerSource>(p => p.ChildLoggerSources.Remove(this));
				_parentLoggerSource = value;
				_parentLoggerSource?.DoIf<ILoggerSource>(p => p.ChildLoggerSources.Add(this));
			}
		}

		[Browsable(false)]
		public ICachedCollection<ILoggerSource> ChildLoggerSources => _childLoggerSources;

		[Browsable(false)]
		public event Action LoggerSettingsChanged;

		protected virtual void RaiseLoggingSettingsChanged()
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			var loggerSettingsChanged = LoggerSettingsChanged;
			if (loggerSettingsChanged == null)
				return;

			loggerSettingsChanged();
		}

		#endregion

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		protected static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll")]
		protected static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

		const int WM_SYSCOMMAND = 0x0112;
		const int SC_SIZE = 0xF000;

		protected const int SW_SHOWNORMAL = 1;
		/// <summary>
		/// Compared against the saved showCmd in OnSourceInitialized to turn a minimized restore
		/// into a normal one.
		/// </summary>
		protected const int SW_SHOWMINIMIZED = 2;
	}
}
