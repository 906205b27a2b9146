namespace OBVENO.View
{
    /// <summary>
    /// Data contract for one saved window layout. Only members marked DataMember are written, so a
    /// new field is not saved until it carries the attribute too.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class StyledWindowSettings
    {
        /// <summary>
        /// Backing fields are kept plain so the serializer sees the same values the properties
        /// expose. Nothing here checks them.
        /// </summary>
        private string windowType;
        private double top;
        private double left;
        private double height;
        private double width;
        private System.Windows.WindowState windowState;
        private bool topmost;
        /// <summary>
        /// SettingsType and Settings are kept as two strings. The code gives no rule linking them,
        /// so reading one without the other is left to callers.
        /// </summary>
        private string settingsType;
        private string settings;
        private WindowPlacementPosition windowPosition;

        /// <summary>
        /// Gets or sets the type of window.
        /// </summary>
        /// <value>The type of window.</value>
        [System.Runtime.Serialization.DataMember]
        public string WindowType
        {
            get
            {
                return windowType;
            }

            set
            {
                windowType = value;
            }
        }

        /// <summary>
        /// Gets or sets the top position of window.
        /// </summary>
        /// <value>The top position of window.</value>
        [System.Runtime.Serialization.DataMember]
        public double Top
        {
            get
            {
                return top;
            }

            set
            {
                top = value;
            }
        }

        /// <summary>
        /// Gets or sets the left position of window.
        /// </summary>
        /// <value>The left position of window.</value>
        [System.Runtime.Serialization.DataMember]
        public double Left
        {
            get
            {
                return left;
            }

            set
            {
                left = value;
            }
        }

        /// <summary>
        /// Gets or sets window height.
        /// </summary>
        /// <value>The height of window.</value>
        [System.Runtime.Serialization.DataMember]
        public double Height
        {
            get
            {
                return height;
            }

            set
            {
                height = value;
            }
        }

        /// <summary>
        /// Gets or sets window width.
        /// </summary>
        /// <value>The width of window.</value>
        [System.Runtime.Serialization.DataMember]
        public double Width
        {
            get
            {
                return width;
            }

            set
            {
                width = value;
            }
        }

        /// <summary>
        /// Gets or sets window state.
        /// </summary>
        /// <value>The state of window.</value>
        [System.Runtime.Serialization.DataMember]
        public System.Windows.WindowState WindowState
        {
            get
            {
                return windowState;
            }

            set
            {
                windowState = value;
            }
        }

        /// <summary>
        /// Gets or sets whether window should always stay in top of other windows.
        /// </summary>
        /// <value>The state of top most.</value>
        [System.Runtime.Serialization.DataMember]
        public bool Topmost
        {
            get
            {
                return topmost;
            }

            set
            {
                topmost = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the settings.
        /// </summary>
        /// <value>The type of the settings.</value>
        [System.Runtime.Serialization.DataMember]
        public string SettingsType
        {
            get
            {
                return settingsType;
            }

            set
            {
                settingsType = value;
            }
        }

        /// <summary>
        /// Gets or sets window's settings.
        /// </summary>
        /// <value>The settings.</value>
        [System.Runtime.Serialization.DataMember]
        public string Settings
        {
            get
            {
                return settings;
            }

            set
            {
                settings = value;
            }
        }

        /// <summary>
        /// The placement object is stored as a whole. A null value is kept as null and is not
        /// replaced here.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public WindowPlacementPosition WindowPosition
        {
            get
            {
                return windowPosition;
            }

            set
            {
                windowPosition = value;
            }
        }
    }

    /// <summary>
    /// Hooks a window's message loop and edits its system menu each time message 0x0018 arrives.
    /// The two flags are read on each of those messages, not once, so changing them later takes
    /// effect the next time the message comes in.
    /// </summary>
    public class SystemMenuHelper
    {
        private System.Windows.Interop.HwndSource hwndSource;
        private bool disableCloseButton;
        private bool removeResizeMenu;

        /// <summary>
        /// Gets a handle to the system menu of the window.
        /// </summary>
        /// <param name="hWnd">Handle to the window.</param>
        /// <param name="bRevert">TRUE to revert the system menu to the default.</param>
        /// <returns>Handle to the system menu.</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetSystemMenu")]
        private static extern System.IntPtr GetSystemMenu(System.IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Modifies the state, appearance, and behavior of an existing menu item in a menu.
        /// </summary>
        /// <param name="hMenu">Handle to the system menu.</param>
        /// <param name="uIDEnableItem">Specifies the identifier of the menu item that the method is to change, as determined by the uPosition parameter.</param>
        /// <param name="uEnable">Controls the interpretation of the uIDEnableItem parameter, and indicates whether the menu item is enabled or disabled.</param>
        /// <returns>The return value specifies the previous state of the menu item (either MF_DISABLED, MF_ENABLED, or MF_GRAYED).</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "EnableMenuItem")]
        private static extern bool EnableMenuItem(System.IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Deletes an item from the specified menu. If the menu item opens a menu or submenu, this method destroys the handle to the menu or submenu and frees the memory used by it.
        /// </summary>
        /// <param name="hMenu">Handle to the system menu.</param>
        /// <param name="uPosition">Specifies the identifier or the position of the menu item to be removed, as determined by the uFlags parameter.</param>
        /// <param name="uFlags">Specifies how the uPosition parameter is interpreted.</param>
        /// <returns>If the function succeeds, the return value is nonzero. If the function fails, the return value is zero.</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "RemoveMenu")]
        private static extern bool RemoveMenu(System.IntPtr hMenu, uint uPosition, uint uFlags);

        /// <summary>
        /// The hook is attached only if the window already has an HwndSource. If this runs before
        /// the window has a handle, FromVisual returns null, no hook is added, and later calls to
        /// AttachHook are not made by this class.
        /// </summary>
        public SystemMenuHelper(System.Windows.Window window)
        {
            AttachHook(window);
        }

        /// <summary>
        /// Gets or sets whether close button should be disable.
        /// </summary>
        /// <value>TRUE to disable the button; otherwise FALSE.</value>
        public bool DisableCloseButton
        {
            get
            {
                return disableCloseButton;
            }

            set
            {
                disableCloseButton = value;
            }
        }

        /// <summary>
        /// Remove resize menu from context menu.
        /// </summary>
        /// <value>The remove resize menu.</value>
        public bool RemoveResizeMenu
        {
            get
            {
                return removeResizeMenu;
            }

            set
            {
                removeResizeMenu = value;
            }
        }

        private void AttachHook(System.Windows.Window window)
        {
            // Guards against adding the same hook twice if AttachHook were called again.
            if (hwndSource == null)
            {
                hwndSource = System.Windows.PresentationSource.FromVisual(window) as System.Windows.Interop.HwndSource;

                if (hwndSource != null)
                {
                    // The hook delegate is held by the HwndSource, which keeps this helper alive
                    // for as long as that source lives.
                    hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
                }
            }
        }

        private System.IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {
            // All other messages pass straight through. The method never marks any message as
            // handled.
            if (msg == 0x0018)
            {
                // Passing false returns the window's current system menu rather than resetting it.
                // That is why entries removed earlier stay removed.
                System.IntPtr menu = GetSystemMenu(hwnd, false);
                // A zero handle means there is no system menu to edit, so both options are skipped
                // silently.
                if (menu != System.IntPtr.Zero)
                {
                    if (DisableCloseButton)
                    {
                        // The return value is ignored. The item is greyed again on every matching
                        // message, so any later re-enable is undone.
                        EnableMenuItem(menu, 0xf060, 1);
                    }

                    if (RemoveResizeMenu)
                    {
                        // Each RemoveMenu call is independent and its result is ignored. Removing
                        // an id that is already gone just fails without effect, so repeating this
                        // block is harmless.
                        RemoveMenu(menu, 0xf120, 0);
                        RemoveMenu(menu, 0xf000, 0);
                        RemoveMenu(menu, 0xf020, 0);
                        RemoveMenu(menu, 0xf030, 0);
                    }
                }
            }

            // Zero is returned while handled stays false, so WPF and the default procedure still
            // process the message normally.
            return System.IntPtr.Zero;
        }
    }

    /// <summary>
    /// Lists every time zone known to the operating system, each shown by its DisplayName.
    /// </summary>
    public class TimeZoneComboBox : System.Windows.Controls.ComboBox
    {
        public TimeZoneComboBox()
        {
            this.DisplayMemberPath = "DisplayName";
            // The designer gets an empty list, so loading the system zones cannot fail or slow the
            // design surface.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // The list is read once, at construction. Zones added to the system later are not
            // shown.
            this.ItemsSource = System.TimeZoneInfo.GetSystemTimeZones();
        }
    }

    /// <summary>
    /// Switch is similar to normal CheckBox. But switch can be styled and animated accordingly.
    /// </summary>
    [System.Windows.TemplatePart(Name = "SwitchOn", Type = typeof (System.Windows.Controls.Border))]
    [System.Windows.TemplatePart(Name = "SwitchOff", Type = typeof (System.Windows.Controls.Border))]
    [System.Windows.TemplatePart(Name = "SwitchThumb", Type = typeof (System.Windows.Controls.Border))]
    public class ToggleSwitch : System.Windows.Controls.CheckBox, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The Checked Foreground property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CheckedForegroundProperty;

        /// <summary>
        /// The Checked Background property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CheckedBackgroundProperty;

        /// <summary>
        /// The Checked Content property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CheckedContentProperty;

        /// <summary>
        /// The Unchecked Foreground property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UncheckedForegroundProperty;

        /// <summary>
        /// The Unchecked Background property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UncheckedBackgroundProperty;

        /// <summary>
        /// The Unchecked Content property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UncheckedContentProperty;

        /// <summary>
        /// The Thumb Brush property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ThumbBrushProperty;

        /// <summary>
        /// The Thumb Arrow Brush property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ThumbArrowBrushProperty;

        /// <summary>
        /// The Thumb Size property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ThumbSizeProperty;

        /// <summary>
        /// The Thumb Margin property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ThumbMarginProperty;

        /// <summary>
        /// The switch on border.
        /// </summary>
        private System.Windows.Controls.Border switchOn;

        /// <summary>
        /// The switch thumb border.
        /// </summary>
        private System.Windows.Controls.Border switchThumb;

        /// <summary>
        /// The switch off border.
        /// </summary>
        private System.Windows.Controls.Border switchOff;

        /// <summary>
        /// Registers the dependency properties and points the default style key at this type. The
        /// control therefore needs a style keyed to ToggleSwitch, normally in a theme dictionary,
        /// to get its template.
        /// </summary>
        static ToggleSwitch()
        {
            CheckedForegroundProperty = System.Windows.DependencyProperty.Register("CheckedForeground", typeof (System.Windows.Media.Brush), typeof (ToggleSwitch), null);
            CheckedBackgroundProperty = System.Windows.DependencyProperty.Register("CheckedBackground", typeof (System.Windows.Media.Brush), typeof (ToggleSwitch), null);
            // "ON" and "OFF" are only defaults. Setting CheckedContent or UncheckedContent
            // replaces them.
            CheckedContentProperty = System.Windows.DependencyProperty.Register("CheckedContent", typeof (string), typeof (ToggleSwitch), new System.Windows.FrameworkPropertyMetadata("ON"));
            UncheckedForegroundProperty = System.Windows.DependencyProperty.Register("UncheckedForeground", typeof (System.Windows.Media.Brush), typeof (ToggleSwitch), null);
            UncheckedBackgroundProperty = System.Windows.DependencyProperty.Register("UncheckedBackground", typeof (System.Windows.Media.Brush), typeof (ToggleSwitch), null);
            UncheckedContentProperty = System.Windows.DependencyProperty.Register("UncheckedContent", typeof (string), typeof (ToggleSwitch), new System.Windows.FrameworkPropertyMetadata("OFF"));
            ThumbBrushProperty = System.Windows.DependencyProperty.Register("ThumbBrush", typeof (System.Windows.Media.Brush), typeof (ToggleSwitch), null);
            ThumbArrowBrushProperty = System.Windows.DependencyProperty.Register("ThumbArrowBrush", typeof (System.Windows.Media.Brush), typeof (ToggleSwitch), null);
            // ThumbSize and ThumbMargin affect measure and arrange because the switch geometry
            // below is derived from them.
            ThumbSizeProperty = System.Windows.DependencyProperty.Register("ThumbSize", typeof (double), typeof (ToggleSwitch), new System.Windows.FrameworkPropertyMetadata(40d, System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure | System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange));
            ThumbMarginProperty = System.Windows.DependencyProperty.Register("ThumbMargin", typeof (double), typeof (ToggleSwitch), new System.Windows.FrameworkPropertyMetadata(0d, System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure | System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange));
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (ToggleSwitch), new System.Windows.FrameworkPropertyMetadata(typeof (ToggleSwitch)));
        }

        /// <summary>
        /// Size-dependent positions are pushed again on load and on every resize so that bindings
        /// see fresh values.
        /// </summary>
        public ToggleSwitch()
        {
            this.Loaded += new System.Windows.RoutedEventHandler(OnLoaded);
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(OnSizeChanged);
        }

        /// <summary>
        /// Gets or sets Checked Foreground Brush. Usually applied to Switch On Text.
        /// </summary>
        public System.Windows.Media.Brush CheckedForeground
        {
            get
            {
                return (System.Windows.Media.Brush)this.GetValue(CheckedForegroundProperty);
            }

            set
            {
                this.SetValue(CheckedForegroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Checked Background Brush. Applied to Switch On Border Background.
        /// </summary>
        public System.Windows.Media.Brush CheckedBackground
        {
            get
            {
                return (System.Windows.Media.Brush)this.GetValue(CheckedBackgroundProperty);
            }

            set
            {
                this.SetValue(CheckedBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Checked Content or Checked Switch On Text.
        /// </summary>
        public string CheckedContent
        {
            get
            {
                return (string)this.GetValue(CheckedContentProperty);
            }

            set
            {
                this.SetValue(CheckedContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Unchecked Foreground Brush. Applied to Switch Off Text.
        /// </summary>
        public System.Windows.Media.Brush UncheckedForeground
        {
            get
            {
                return (System.Windows.Media.Brush)this.GetValue(UncheckedForegroundProperty);
            }

            set
            {
                this.SetValue(UncheckedForegroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Unchecked Background Brush. Applied to Switch Off Border Background.
        /// </summary>
        public System.Windows.Media.Brush UncheckedBackground
        {
            get
            {
                return (System.Windows.Media.Brush)this.GetValue(UncheckedBackgroundProperty);
            }

            set
            {
                this.SetValue(UncheckedBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Unchecked Content or Switch Off Text.
        /// </summary>
        public string UncheckedContent
        {
            get
            {
                return (string)this.GetValue(UncheckedContentProperty);
            }

            set
            {
                this.SetValue(UncheckedContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Thumb Brush. Applied to Switch Thumb Border Background.
        /// </summary>
        public System.Windows.Media.Brush ThumbBrush
        {
            get
            {
                return (System.Windows.Media.Brush)this.GetValue(ThumbBrushProperty);
            }

            set
            {
                this.SetValue(ThumbBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Thumb Arrow Brush. Applied to Arrow Border inside Switch Thumb Border.
        /// </summary>
        public System.Windows.Media.Brush ThumbArrowBrush
        {
            get
            {
                return (System.Windows.Media.Brush)this.GetValue(ThumbArrowBrushProperty);
            }

            set
            {
                this.SetValue(ThumbArrowBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Thumb Size.
        /// </summary>
        public double ThumbSize
        {
            get
            {
                return (double)this.GetValue(ThumbSizeProperty);
            }

            set
            {
                this.SetValue(ThumbSizeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Thumb Margin.
        /// </summary>
        public double ThumbMargin
        {
            get
            {
                return (double)this.GetValue(ThumbMarginProperty);
            }

            set
            {
                this.SetValue(ThumbMarginProperty, value);
            }
        }

        /// <summary>
        /// Gets actual height of CheckBox.
        /// </summary>
        public double ActualHeightValue
        {
            get
            {
                // Before the first layout pass ActualHeight is 0. Falling back to an explicit
                // Height gives templates a usable value early. An unset Height is NaN and is
                // skipped.
                if (this.ActualHeight < double.Epsilon && !double.IsNaN(this.Height))
                {
                    return this.Height;
                }

                return this.ActualHeight;
            }
        }

        /// <summary>
        /// Gets actual width of CheckBox.
        /// </summary>
        public double ActualWidthValue
        {
            get
            {
                // Same fallback for width. With ActualWidth 0 and Width 100, this returns 100.
                if (this.ActualWidth < double.Epsilon && !double.IsNaN(this.Width))
                {
                    return this.Width;
                }

                return this.ActualWidth;
            }
        }

        /// <summary>
        /// Gets actual width of Switch which includes Switch Border and Thumb.
        /// </summary>
        public double ActualSwitchWidthValue
        {
            get
            {
                // Width of the sliding track. For example, width 100, ThumbSize 40 and ThumbMargin
                // 0 give 100 − 40 − 0 + 2 = 62.
                return ActualWidthValue - ThumbSize - ThumbMargin + 2d;
            }
        }

        /// <summary>
        /// Gets left position of Switch On when animation is completed.
        /// </summary>
        public double ActualSwitchOnPosition
        {
            get
            {
                // The on track rests fully off to the left. With the numbers above it sits at −62.
                return -ActualSwitchWidthValue;
            }
        }

        /// <summary>
        /// Gets left position of Switch Off when animation is completed.
        /// </summary>
        public double ActualSwitchOffPosition
        {
            get
            {
                // The off track starts just right of the thumb. ThumbSize 40 and margin 0 give 40
                // − 2 = 38.
                return ThumbSize + ThumbMargin - 2d;
            }
        }

        /// <summary>
        /// When ToggleSwitch is loaded (happens once at start up) this function will be called to handle switch on or off since this is a checkbox.
        /// </summary>
        /// <param name="sender">Sender is not used.</param>
        /// <param name="e">Routed Event Arguments is not used.</param>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-parented. The handler is detached so
            // the initial state is applied only once.
            this.Loaded -= new System.Windows.RoutedEventHandler(OnLoaded);
            UpdateSwitchSize();
            // A null IsChecked (the indeterminate state) is shown as off.
            ApplySwitch(this.IsChecked == true);
        }

        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            UpdateSwitchSize();
        }

        /// <summary>
        /// When a control template is applied to this ToggleSwitch, the control template is first loaded and then ApplyTemplate is called. During ApplyTemplate, the visual tree will be loaded and this will become accessible.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Template parts are looked up by name. A template missing any of the three, or using
            // another element type, leaves the field null and turns off all animation.
            switchThumb = this.GetTemplateChild("SwitchThumb") as System.Windows.Controls.Border;
            switchOn = this.GetTemplateChild("SwitchOn") as System.Windows.Controls.Border;
            switchOff = this.GetTemplateChild("SwitchOff") as System.Windows.Controls.Border;
            // Bindings inside the new template are refreshed straight away, without waiting for a
            // resize.
            UpdateSwitchSize();
        }

        /// <summary>
        /// Callback function when the Checkbox is checked - will invoke the switch.
        /// </summary>
        protected override void OnChecked(System.Windows.RoutedEventArgs e)
        {
            // The visual is moved before the base class raises Checked, so handlers see the
            // animation already started.
            ApplySwitch(true);
            base.OnChecked(e);
        }

        /// <summary>
        /// Callback function when the Checkbox is unchecked - will invoke the switch.
        /// </summary>
        protected override void OnUnchecked(System.Windows.RoutedEventArgs e)
        {
            ApplySwitch(false);
            base.OnUnchecked(e);
        }

        /// <summary>
        /// Applies Switch On or Off based on value.
        /// </summary>
        /// <param name="isOn">Indicates whether to switch on (true).</param>
        private void ApplySwitch(bool isOn)
        {
            // Before the template is applied there is nothing to move. The state is applied again
            // in OnLoaded.
            if (switchThumb == null || switchOn == null || switchOff == null)
            {
                return;
            }

            // All three parts move together over the same 100 ms. With width 100, ThumbSize 40 and
            // margin 0: going on sends the thumb to −1, the on track to 60 and the off track to
            // 100. Going off sends them to −62, −1 and 38.
            new System.Windows.Media.Animation.Storyboard
            {
                Children =
                {
                    CreateSwitchAnimation(switchThumb, isOn ? -1d : ActualSwitchOnPosition - ThumbMargin),
                    CreateSwitchAnimation(switchOn, isOn ? ActualSwitchWidthValue + ThumbMargin - 2d : -1d),
                    CreateSwitchAnimation(switchOff, isOn ? ActualWidthValue + ThumbMargin : ActualSwitchOffPosition)
                }
            }.Begin();
        }

        /// <summary>
        /// Creates Switch Animation.
        /// </summary>
        /// <param name="target">Target object to be animated.</param>
        /// <param name="position">Animation To value which is Switch Position.</param>
        private static System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames CreateSwitchAnimation(System.Windows.DependencyObject target, double position)
        {
            // Starting at zero with a single key frame means each animation runs from the current
            // value. A toggle made mid-animation therefore continues from where the part is.
            System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames animation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames
            {
                BeginTime = System.TimeSpan.Zero
            };
            animation.KeyFrames = new System.Windows.Media.Animation.DoubleKeyFrameCollection
            {
                new System.Windows.Media.Animation.SplineDoubleKeyFrame
                {
                    // A spline key frame without a KeySpline moves linearly to the target in 100
                    // ms.
                    KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(System.TimeSpan.FromMilliseconds(100d)), Value = position
                }
            };
            // The storyboard is not kept. Each toggle starts a new one that takes over the same
            // properties.
            System.Windows.Media.Animation.Storyboard.SetTarget(animation, target);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(animation, new System.Windows.PropertyPath("(0).(1)", System.Windows.UIElement.RenderTransformProperty, System.Windows.Media.TranslateTransform.XProperty));
            return animation;
        }

        /// <summary>
        /// Sets Switch Size parameters.
        /// </summary>
        private void UpdateSwitchSize()
        {
            // Only change notifications are raised here. The size values are computed when read,
            // so anything bound to them re-reads the current numbers.
            OnPropertyChanged("ActualWidthValue");
            OnPropertyChanged("ActualHeightValue");
            OnPropertyChanged("ActualSwitchWidthValue");
            OnPropertyChanged("ActualSwitchOnPosition");
            OnPropertyChanged("ActualSwitchOffPosition");
        }

        /// <summary>
        /// Lets templates bind to the computed, non-dependency properties above, which have no
        /// dependency property to notify through.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied first so a handler removed on another thread between the
            // check and the call cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Lists user groups supplied by the shared service provider, each shown by its Name.
    /// </summary>
    public class UserGroupComboBox : System.Windows.Controls.ComboBox
    {
        public UserGroupComboBox()
        {
            this.DisplayMemberPath = "Name";
            // The designer gets an empty list, so the service provider is never called at design
            // time.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // The sequence is read once at construction. If the provider returns a live or lazily
            // evaluated sequence, the combo box enumerates it whenever it rebuilds its items.
            this.ItemsSource = Utils.Common.ServiceProvider.Get<System.Collections.Generic.IEnumerable<OBVENO.DataFeedsCore.UserGroup>>();
        }
    }
}
