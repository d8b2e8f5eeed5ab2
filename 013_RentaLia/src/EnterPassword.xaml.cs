/*
 * Shows a password prompt window and decides whether the typed password is accepted. The injected
 * integrator supplies the test-mode flag and the configured passwords. The flag hides the
 * change-password checkbox in the constructor and, in the OK handler, picks which configured value
 * the input must match. A successful check can open a modal SetupNewPassword dialog before the
 * window sets DialogResult to true and closes. Cancel sets it to false. Each shown explicit
 * IEnterPassword member forwards to the same-named Window member, so callers holding only the
 * interface can drive the real window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ZalraVex.Interface;
using Messaging;
using Messaging.Messages;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for EnterPassword.xaml
    /// </summary>
    public partial class EnterPassword : Window, IEnterPassword, IDisposable
    {
        /// <summary>
        /// Set once in the constructor and read in two places: the constructor, to hide the
        /// checkbox, and btnOk_Click, to choose which configured password to compare. The
        /// constructor reads IsTestModeSecurity without a null check, so a null integrator fails
        /// there rather than later at OK.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;

        /// <summary>
        /// The order matters. InitializeComponent must run before tbPassword and cbChangePassword
        /// are used, because those markup-named fields are assigned inside it.
        /// </summary>
        public EnterPassword(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            // Loads the markup and assigns the named controls; any use of tbPassword or
            // cbChangePassword above this call would see null fields.
            InitializeComponent();
            // Asks for focus on the password box during construction, before the caller shows the
            // window, so typing can begin in that box.
            tbPassword.Focus();
            // The handler is attached to the password box rather than the window. It therefore
            // sees KeyDown only while keyboard focus is inside that box.
            tbPassword.KeyDown += FocusHelper.Window_KeyDown;
            // Visibility.Hidden, unlike Collapsed, keeps the checkbox's layout space, so the
            // dialog's size does not change between test and normal modes. Hiding it does not
            // change its IsChecked value, which btnOk_Click still reads.
            if (_easyIntegrator.IsTestModeSecurity)
                cbChangePassword.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Explicit implementation makes this reachable only through an IEnterPassword reference;
        /// code holding an EnterPassword calls the Window method directly. Show returns at once,
        /// whereas ShowDialog blocks.
        /// </summary>
        void IEnterPassword.Show() => Show();

        /// <summary>
        /// Hide leaves the window alive and reopenable with Show; Close below ends it for good.
        /// </summary>
        void IEnterPassword.Hide() => Hide();

        /// <summary>
        /// After Close the Window cannot be shown again, so a new EnterPassword must be constructed
        /// for another prompt.
        /// </summary>
        void IEnterPassword.Close() => Close();

        /// <summary>
        /// Window.DragMove requires the left mouse button to be down. Calling it through the
        /// interface outside a left-button press throws, which is why EnterPassword_OnMouseDown
        /// checks the button first.
        /// </summary>
        void IEnterPassword.DragMove() => DragMove();

        /// <summary>
        /// Blocks until the window closes and returns its DialogResult. btnOk_Click yields true
        /// after a matching password, btnCancel_Click yields false, and closing the window without
        /// either button also yields false.
        /// </summary>
        bool? IEnterPassword.ShowDialog() => ShowDialog();

        /// <summary>
        /// Returns whether the window became the active one, as Window.Activate reports it.
        /// </summary>
        bool IEnterPassword.Activate() => Activate();

        /// <summary>
        /// The property accessors from here on pass reads and writes straight through to the
        /// Window, so a value set through the interface is the same value the window itself sees.
        /// </summary>
        System.Windows.Shell.TaskbarItemInfo IEnterPassword.TaskbarItemInfo
        {
            get => TaskbarItemInfo;
            set => TaskbarItemInfo = value;
        }

        /// <summary>
        /// WPF allows AllowsTransparency to be changed only before the window is first shown;
        /// setting it afterwards through this accessor throws, just as on the Window.
        /// </summary>
        bool IEnterPassword.AllowsTransparency
        {
            get => AllowsTransparency;
            set => AllowsTransparency = value;
        }

        /// <summary>
        /// Icon is the window's title-bar and taskbar image; a null value lets WPF fall back to its
        /// default.
        /// </summary>
        System.Windows.Media.ImageSource IEnterPassword.Icon
        {
            get => Icon;
            set => Icon = value;
        }

        /// <summary>
        /// SizeToContent controls whether the window sizes itself from its content; setting Width
        /// or Height manually resets it to Manual.
        /// </summary>
        System.Windows.SizeToContent IEnterPassword.SizeToContent
        {
            get => SizeToContent;
            set => SizeToContent = value;
        }

        /// <summary>
        /// Top and Left are in device-independent units relative to the screen; they are overridden
        /// by WindowStartupLocation when the window first opens unless that is Manual.
        /// </summary>
        double IEnterPassword.Top
        {
            get => Top;
            set => Top = value;
        }

        double IEnterPassword.Left
        {
            get => Left;
            set => Left = value;
        }

        /// <summary>
        /// Read-only: RestoreBounds is the size and position the window would return to from a
        /// minimized or maximized state.
        /// </summary>
        System.Windows.Rect IEnterPassword.RestoreBounds => RestoreBounds;

        System.Windows.WindowStartupLocation IEnterPassword.WindowStartupLocation
        {
            get => WindowStartupLocation;
            set => WindowStartupLocation = value;
        }

        bool IEnterPassword.ShowInTaskbar
        {
            get => ShowInTaskbar;
            set => ShowInTaskbar = value;
        }

        bool IEnterPassword.IsActive => IsActive;

        /// <summary>
        /// Owner ties this window's lifetime and stacking to another window; a window cannot own
        /// itself, and assigning an owner that has never been shown throws.
        /// </summary>
        System.Windows.Window IEnterPassword.Owner
        {
            get => Owner;
            set => Owner = value;
        }

        /// <summary>
        /// Read-only collection of windows whose Owner is this window, exposed without copying.
        /// </summary>
        System.Windows.WindowCollection IEnterPassword.OwnedWindows => OwnedWindows;

        /// <summary>
        /// Setting DialogResult is only valid while the window was opened with ShowDialog; on a
        /// window opened with Show it throws InvalidOperationException. The two button handlers
        /// rely on the same rule, so callers must open this prompt modally.
        /// </summary>
        bool? IEnterPassword.DialogResult
        {
            get => DialogResult;
            set => DialogResult = value;
        }

        System.Windows.WindowStyle IEnterPassword.WindowStyle
        {
            get => WindowStyle;
            set => WindowStyle = value;
        }

        /// <summary>
        /// WindowState switches between normal, minimized and maximized; RestoreBounds above
        /// reflects the normal-state rectangle.
        /// </summary>
        System.Windows.WindowState IEnterPassword.WindowState
        {
            get => WindowState;
            set => WindowState = value;
        }

        System.Windows.ResizeMode IEnterPassword.ResizeMode
        {
            get => ResizeMode;
            set => ResizeMode = value;
        }

        /// <summary>
        /// Topmost keeps the window above non-topmost windows; it is separate from the foreground
        /// request made in EnterPassword_OnLoaded.
        /// </summary>
        bool IEnterPassword.Topmost
        {
            get => Topmost;
            set => Topmost = value;
        }

        /// <summary>
        /// ShowActivated decides whether Show and ShowDialog activate the window when it appears;
        /// it must be set before showing to have an effect.
        /// </summary>
        bool IEnterPassword.ShowActivated
        {
            get => ShowActivated;
            set => ShowActivated = value;
        }

        bool IEnterPassword.HasContent => HasContent;

        System.Windows.DataTemplate IEnterPassword.ContentTemplate
        {
            get => ContentTemplate;
            set => ContentTemplate = value;
        }

        System.Windows.Controls.DataTemplateSelector IEnterPassword.ContentTemplateSelector
        {
            get => ContentTemplateSelector;
            set => ContentTemplateSelector = value;
        }

        string IEnterPassword.ContentStringFormat
        {
            get => ContentStringFormat;
            set => ContentStringFormat = value;
        }

        System.Windows.Media.Brush IEnterPassword.BorderBrush
        {
            get => BorderBrush;
            set => BorderBrush = value;
        }

        System.Windows.Thickness IEnterPassword.BorderThickness
        {
            get => BorderThickness;
            set => BorderThickness = value;
        }

        System.Windows.Media.Brush IEnterPassword.Background
        {
            get => Background;
            set => Background = value;
        }

        System.Windows.Media.Brush IEnterPassword.Foreground
        {
            get => Foreground;
            set => Foreground = value;
        }

        System.Windows.Media.FontFamily IEnterPassword.FontFamily
        {
            get => FontFamily;
            set => FontFamily = value;
        }

        double IEnterPassword.FontSize
        {
            get => FontSize;
            set => FontSize = value;
        }

        System.Windows.FontStretch IEnterPassword.FontStretch
        {
            get => FontStretch;
            set => FontStretch = value;
        }

        System.Windows.FontStyle IEnterPassword.FontStyle
        {
            get => FontStyle;
            set => FontStyle = value;
        }

        System.Windows.FontWeight IEnterPassword.FontWeight
        {
            get => FontWeight;
            set => FontWeight = value;
        }

        System.Windows.HorizontalAlignment IEnterPassword.HorizontalContentAlignment
        {
            get => HorizontalContentAlignment;
            set => HorizontalContentAlignment = value;
        }

        System.Windows.VerticalAlignment IEnterPassword.VerticalContentAlignment
        {
            get => VerticalContentAlignment;
            set => VerticalContentAlignment = value;
        }

        int IEnterPassword.TabIndex
        {
            get => TabIndex;
            set => TabIndex = value;
        }

        bool IEnterPassword.IsTabStop
        {
            get => IsTabStop;
            set => IsTabStop = value;
        }

        System.Windows.Thickness IEnterPassword.Padding
        {
            get => Padding;
            set => Padding = value;
        }

        System.Windows.Controls.ControlTemplate IEnterPassword.Template
        {
            get => Template;
            set => Template = value;
        }

        System.Windows.Style IEnterPassword.Style
        {
            get => Style;
            set => Style = value;
        }

        bool IEnterPassword.OverridesDefaultStyle
        {
            get => OverridesDefaultStyle;
            set => OverridesDefaultStyle = value;
        }

        bool IEnterPassword.UseLayoutRounding
        {
            get => UseLayoutRounding;
            set => UseLayoutRounding = value;
        }

        /// <summary>
        /// Triggers, Resources and the other collection properties are handed out as the live
        /// objects, so edits through the interface change the window directly.
        /// </summary>
        System.Windows.TriggerCollection IEnterPassword.Triggers => Triggers;

        System.Windows.DependencyObject IEnterPassword.TemplatedParent => TemplatedParent;

        System.Windows.ResourceDictionary IEnterPassword.Resources
        {
            get => Resources;
            set => Resources = value;
        }

        /// <summary>
        /// DataContext flows down to child elements that do not set their own, so replacing it here
        /// affects bindings inside the window.
        /// </summary>
        object IEnterPassword.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        System.Windows.Data.BindingGroup IEnterPassword.BindingGroup
        {
            get => BindingGroup;
            set => BindingGroup = value;
        }

        System.Windows.Markup.XmlLanguage IEnterPassword.Language
        {
            get => Language;
            set => Language = value;
        }

        object IEnterPassword.Tag
        {
            get => Tag;
            set => Tag = value;
        }

        System.Windows.Input.InputScope IEnterPassword.InputScope
        {
            get => InputScope;
            set => InputScope = value;
        }

        /// <summary>
        /// ActualWidth and ActualHeight are results of the last layout pass and read as zero before
        /// the window has been laid out.
        /// </summary>
        double IEnterPassword.ActualWidth => ActualWidth;

        double IEnterPassword.ActualHeight => ActualHeight;

        System.Windows.Media.Transform IEnterPassword.LayoutTransform
        {
            get => LayoutTransform;
            set => LayoutTransform = value;
        }

        double IEnterPassword.MinWidth
        {
            get => MinWidth;
            set => MinWidth = value;
        }

        double IEnterPassword.MaxWidth
        {
            get => MaxWidth;
            set => MaxWidth = value;
        }

        double IEnterPassword.MinHeight
        {
            get => MinHeight;
            set => MinHeight = value;
        }

        double IEnterPassword.MaxHeight
        {
            get => MaxHeight;
            set => MaxHeight = value;
        }

        System.Windows.FlowDirection IEnterPassword.FlowDirection
        {
            get => FlowDirection;
            set => FlowDirection = value;
        }

        System.Windows.Thickness IEnterPassword.Margin
        {
            get => Margin;
            set => Margin = value;
        }

        System.Windows.HorizontalAlignment IEnterPassword.HorizontalAlignment
        {
            get => HorizontalAlignment;
            set => HorizontalAlignment = value;
        }

        System.Windows.VerticalAlignment IEnterPassword.VerticalAlignment
        {
            get => VerticalAlignment;
            set => VerticalAlignment = value;
        }

        System.Windows.Style IEnterPassword.FocusVisualStyle
        {
            get => FocusVisualStyle;
            set => FocusVisualStyle = value;
        }

        System.Windows.Input.Cursor IEnterPassword.Cursor
        {
            get => Cursor;
            set => Cursor = value;
        }

        bool IEnterPassword.ForceCursor
        {
            get => ForceCursor;
            set => ForceCursor = value;
        }

        bool IEnterPassword.IsInitialized => IsInitialized;

        bool IEnterPassword.IsLoaded => IsLoaded;

        object IEnterPassword.ToolTip
        {
            get => ToolTip;
            set => ToolTip = value;
        }

        System.Windows.Controls.ContextMenu IEnterPassword.ContextMenu
        {
            get => ContextMenu;
            set => ContextMenu = value;
        }

        System.Windows.DependencyObject IEnterPassword.Parent => Parent;

        System.Windows.Input.InputBindingCollection IEnterPassword.InputBindings => InputBindings;

        System.Windows.Input.CommandBindingCollection IEnterPassword.CommandBindings => CommandBindings;

        bool IEnterPassword.AllowDrop
        {
            get => AllowDrop;
            set => AllowDrop = value;
        }

        System.Windows.Size IEnterPassword.DesiredSize => DesiredSize;

        bool IEnterPassword.IsMeasureValid => IsMeasureValid;

        bool IEnterPassword.IsArrangeValid => IsArrangeValid;

        /// <summary>
        /// RenderSize is normally written by the layout system; a value set here can be replaced by
        /// the next Arrange pass.
        /// </summary>
        System.Windows.Size IEnterPassword.RenderSize
        {
            get => RenderSize;
            set => RenderSize = value;
        }

        System.Windows.Media.Transform IEnterPassword.RenderTransform
        {
            get => RenderTransform;
            set => RenderTransform = value;
        }

        System.Windows.Point IEnterPassword.RenderTransformOrigin
        {
            get => RenderTransformOrigin;
            set => RenderTransformOrigin = value;
        }

        bool IEnterPassword.IsMouseCaptureWithin => IsMouseCaptureWithin;

        bool IEnterPassword.IsStylusCaptureWithin => IsStylusCaptureWithin;

        bool IEnterPassword.IsInputMethodEnabled => IsInputMethodEnabled;

        double IEnterPassword.Opacity
        {
            get => Opacity;
            set => Opacity = value;
        }

        System.Windows.Media.Brush IEnterPassword.OpacityMask
        {
            get => OpacityMask;
            set => OpacityMask = value;
        }

        System.Windows.Media.Effects.BitmapEffect IEnterPassword.BitmapEffect
        {
            get => BitmapEffect;
            set => BitmapEffect = value;
        }

        System.Windows.Media.Effects.Effect IEnterPassword.Effect
        {
            get => Effect;
            set => Effect = value;
        }

        System.Windows.Media.Effects.BitmapEffectInput IEnterPassword.BitmapEffectInput
        {
            get => BitmapEffectInput;
            set => BitmapEffectInput = value;
        }

        System.Windows.Media.CacheMode IEnterPassword.CacheMode
        {
            get => CacheMode;
            set => CacheMode = value;
        }

        string IEnterPassword.Uid
        {
            get => Uid;
            set => Uid = value;
        }

        /// <summary>
        /// Setting Visibility to Visible on a closed-then-reused window is not possible; while
        /// open, Hidden hides the window without closing it, like Hide.
        /// </summary>
        System.Windows.Visibility IEnterPassword.Visibility
        {
            get => Visibility;
            set => Visibility = value;
        }

        bool IEnterPassword.ClipToBounds
        {
            get => ClipToBounds;
            set => ClipToBounds = value;
        }

        System.Windows.Media.Geometry IEnterPassword.Clip
        {
            get => Clip;
            set => Clip = value;
        }

        bool IEnterPassword.SnapsToDevicePixels
        {
            get => SnapsToDevicePixels;
            set => SnapsToDevicePixels = value;
        }

        bool IEnterPassword.IsFocused => IsFocused;

        /// <summary>
        /// The interface exposes IsEnabled only as a setter method, so callers can enable or
        /// disable the window but cannot read the flag through IEnterPassword.
        /// </summary>
        void IEnterPassword.set_IsEnabled(bool value) => IsEnabled = value;

        bool IEnterPassword.IsHitTestVisible
        {
            get => IsHitTestVisible;
            set => IsHitTestVisible = value;
        }

        bool IEnterPassword.IsVisible => IsVisible;

        int IEnterPassword.PersistId => PersistId;

        bool IEnterPassword.IsManipulationEnabled
        {
            get => IsManipulationEnabled;
            set => IsManipulationEnabled = value;
        }

        bool IEnterPassword.AreAnyTouchesOver => AreAnyTouchesOver;

        bool IEnterPassword.AreAnyTouchesDirectlyOver => AreAnyTouchesDirectlyOver;

        bool IEnterPassword.AreAnyTouchesCapturedWithin => AreAnyTouchesCapturedWithin;

        bool IEnterPassword.AreAnyTouchesCaptured => AreAnyTouchesCaptured;

        /// <summary>
        /// The four touch collections are live enumerations from WPF, reflecting touches at the
        /// moment they are enumerated.
        /// </summary>
        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> IEnterPassword.TouchesCaptured =>
            TouchesCaptured;

        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> IEnterPassword.TouchesCapturedWithin =>
            TouchesCapturedWithin;

        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> IEnterPassword.TouchesOver =>
            TouchesOver;

        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> IEnterPassword.TouchesDirectlyOver =>
            TouchesDirectlyOver;

        System.Windows.DependencyObjectType IEnterPassword.DependencyObjectType => DependencyObjectType;

        bool IEnterPassword.IsSealed => IsSealed;

        /// <summary>
        /// Window members have thread affinity. Callers on another thread must go through this
        /// Dispatcher, or they will fail the VerifyAccess check further down.
        /// </summary>
        System.Windows.Threading.Dispatcher IEnterPassword.Dispatcher => Dispatcher;

        /// <summary>
        /// The event accessors from here on add and remove handlers directly on the Window's
        /// events. A handler added through the interface must be removed with the same delegate
        /// instance, either through the interface or on the window.
        /// </summary>
        event EventHandler IEnterPassword.SourceInitialized
        {
            add => SourceInitialized += value;
            remove => SourceInitialized -= value;
        }

        event EventHandler IEnterPassword.Activated
        {
            add => Activated += value;
            remove => Activated -= value;
        }

        event EventHandler IEnterPassword.Deactivated
        {
            add => Deactivated += value;
            remove => Deactivated -= value;
        }

        event EventHandler IEnterPassword.StateChanged
        {
            add => StateChanged += value;
            remove => StateChanged -= value;
        }

        event EventHandler IEnterPassword.LocationChanged
        {
            add => LocationChanged += value;
            remove => LocationChanged -= value;
        }

        /// <summary>
        /// A Closing handler that sets Cancel keeps the window open, and that also stops the Close
        /// calls made by btnOk_Click and btnCancel_Click.
        /// </summary>
        event System.ComponentModel.CancelEventHandler IEnterPassword.Closing
        {
            add => Closing += value;
            remove => Closing -= value;
        }

        event EventHandler IEnterPassword.Closed
        {
            add => Closed += value;
            remove => Closed -= value;
        }

        /// <summary>
        /// The double-click events are raised by Control on top of the ordinary mouse-down events,
        /// which EnterPassword_OnMouseDown also receives.
        /// </summary>
        event System.Windows.Input.MouseButtonEventHandler IEnterPassword.PreviewMouseDoubleClick
        {
            add => PreviewMouseDoubleClick += value;
            remove => PreviewMouseDoubleClick -= value;
        }

        event System.Windows.Input.MouseButtonEventHandler IEnterPassword.MouseDoubleClick
        {
            add => MouseDoubleClick += value;
            remove => MouseDoubleClick -= value;
        }

        /// <summary>
        /// The methods from here on forward their arguments unchanged and return the Window's own
        /// result.
        /// </summary>
        bool IEnterPassword.ShouldSerializeStyle() => ShouldSerializeStyle();

        bool IEnterPassword.ApplyTemplate() => ApplyTemplate();

        void IEnterPassword.BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard) =>
            BeginStoryboard(storyboard);

        void IEnterPassword.BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard,
            System.Windows.Media.Animation.HandoffBehavior handoffBehavior) =>
            BeginStoryboard(storyboard, handoffBehavior);

        void IEnterPassword.BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard,
            System.Windows.Media.Animation.HandoffBehavior handoffBehavior, bool isControllable) =>
            BeginStoryboard(storyboard, handoffBehavior, isControllable);

        bool IEnterPassword.ShouldSerializeTriggers() => ShouldSerializeTriggers();

        bool IEnterPassword.ShouldSerializeResources() => ShouldSerializeResources();

        object IEnterPassword.FindResource(object resourceKey) => FindResource(resourceKey);

        object IEnterPassword.TryFindResource(object resourceKey) => TryFindResource(resourceKey);

        void IEnterPassword.SetResourceReference(System.Windows.DependencyProperty dp, object name) =>
            SetResourceReference(dp, name);

        /// <summary>
        /// The binding helpers act on this window's dependency properties; SetBinding with a string
        /// path binds against the current DataContext.
        /// </summary>
        System.Windows.Data.BindingExpression IEnterPassword.GetBindingExpression(System.Windows.DependencyProperty dp) =>
            GetBindingExpression(dp);

        System.Windows.Data.BindingExpressionBase IEnterPassword.SetBinding(System.Windows.DependencyProperty dp,
            System.Windows.Data.BindingBase binding) => SetBinding(dp, binding);

        System.Windows.Data.BindingExpression IEnterPassword.SetBinding(System.Windows.DependencyProperty dp,
            string path) => SetBinding(dp, path);

        void IEnterPassword.BringIntoView() => BringIntoView();

        void IEnterPassword.BringIntoView(System.Windows.Rect targetRectangle) => BringIntoView(targetRectangle);

        /// <summary>
        /// RegisterName and FindName use the window's name scope, the same scope that markup names
        /// such as tbPassword are registered in.
        /// </summary>
        void IEnterPassword.RegisterName(string name, object scopedElement) => RegisterName(name, scopedElement);

        void IEnterPassword.UnregisterName(string name) => UnregisterName(name);

        object IEnterPassword.FindName(string name) => FindName(name);

        void IEnterPassword.UpdateDefaultStyle() => UpdateDefaultStyle();

        event EventHandler<System.Windows.Data.DataTransferEventArgs> IEnterPassword.TargetUpdated
        {
            add => TargetUpdated += value;
            remove => TargetUpdated -= value;
        }

        event EventHandler<System.Windows.Data.DataTransferEventArgs> IEnterPassword.SourceUpdated
        {
            add => SourceUpdated += value;
            remove => SourceUpdated -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.DataContextChanged
        {
            add => DataContextChanged += value;
            remove => DataContextChanged -= value;
        }

        event System.Windows.RequestBringIntoViewEventHandler IEnterPassword.RequestBringIntoView
        {
            add => RequestBringIntoView += value;
            remove => RequestBringIntoView -= value;
        }

        event System.Windows.SizeChangedEventHandler IEnterPassword.SizeChanged
        {
            add => SizeChanged += value;
            remove => SizeChanged -= value;
        }

        event EventHandler IEnterPassword.Initialized
        {
            add => Initialized += value;
            remove => Initialized -= value;
        }

        event System.Windows.RoutedEventHandler IEnterPassword.Loaded
        {
            add => Loaded += value;
            remove => Loaded -= value;
        }

        event System.Windows.RoutedEventHandler IEnterPassword.Unloaded
        {
            add => Unloaded += value;
            remove => Unloaded -= value;
        }

        event System.Windows.Controls.ToolTipEventHandler IEnterPassword.ToolTipOpening
        {
            add => ToolTipOpening += value;
            remove => ToolTipOpening -= value;
        }

        event System.Windows.Controls.ToolTipEventHandler IEnterPassword.ToolTipClosing
        {
            add => ToolTipClosing += value;
            remove => ToolTipClosing -= value;
        }

        event System.Windows.Controls.ContextMenuEventHandler IEnterPassword.ContextMenuOpening
        {
            add => ContextMenuOpening += value;
            remove => ContextMenuOpening -= value;
        }

        event System.Windows.Controls.ContextMenuEventHandler IEnterPassword.ContextMenuClosing
        {
            add => ContextMenuClosing += value;
            remove => ContextMenuClosing -= value;
        }

        bool IEnterPassword.ShouldSerializeInputBindings() => ShouldSerializeInputBindings();

        bool IEnterPassword.ShouldSerializeCommandBindings() => ShouldSerializeCommandBindings();

        /// <summary>
        /// With handledEventsToo true, the handler also runs for routed events already marked
        /// handled by an earlier element.
        /// </summary>
        void IEnterPassword.AddHandler(System.Windows.RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
            => AddHandler(routedEvent, handler, handledEventsToo);

        void IEnterPassword.AddToEventRoute(System.Windows.EventRoute route, System.Windows.RoutedEventArgs e)
            => AddToEventRoute(route, e);

        /// <summary>
        /// Invalidating only schedules a new measure, arrange or render pass; UpdateLayout below
        /// forces pending layout to run synchronously.
        /// </summary>
        void IEnterPassword.InvalidateMeasure() => InvalidateMeasure();

        void IEnterPassword.InvalidateArrange() => InvalidateArrange();

        void IEnterPassword.InvalidateVisual() => InvalidateVisual();

        /// <summary>
        /// Measure and Arrange are layout passes normally driven by WPF itself; calling them
        /// directly runs the pass with the given size or rectangle.
        /// </summary>
        void IEnterPassword.Measure(System.Windows.Size availableSize) => Measure(availableSize);

        void IEnterPassword.Arrange(System.Windows.Rect finalRect) => Arrange(finalRect);

        void IEnterPassword.UpdateLayout() => UpdateLayout();

        /// <summary>
        /// Converts a point from this window's coordinates into relativeTo's; both must share a
        /// visual tree ancestor or the call throws.
        /// </summary>
        System.Windows.Point IEnterPassword.TranslatePoint(System.Windows.Point point, System.Windows.UIElement relativeTo) =>
            TranslatePoint(point, relativeTo);

        System.Windows.IInputElement IEnterPassword.InputHitTest(System.Windows.Point point) => InputHitTest(point);

        /// <summary>
        /// Returns whether the touch device was captured, and false if another element already
        /// holds it.
        /// </summary>
        bool IEnterPassword.CaptureTouch(System.Windows.Input.TouchDevice touchDevice) => CaptureTouch(touchDevice);

        bool IEnterPassword.ReleaseTouchCapture(System.Windows.Input.TouchDevice touchDevice) =>
            ReleaseTouchCapture(touchDevice);

        void IEnterPassword.ReleaseAllTouchCaptures() => ReleaseAllTouchCaptures();

        event System.Windows.Input.MouseButtonEventHandler IEnterPassword.PreviewMouseDown
        {
            add => PreviewMouseDown += value;
            remove => PreviewMouseDown -= value;
        }

        event System.Windows.Input.MouseButtonEventHandler IEnterPassword.MouseDown
        {
            add => MouseDown += value;
            remove => MouseDown -= value;
        }

        event System.Windows.Input.MouseButtonEventHandler IEnterPassword.PreviewMouseUp
        {
            add => PreviewMouseUp += value;
            remove => PreviewMouseUp -= value;
        }

        event System.Windows.Input.MouseButtonEventHandler IEnterPassword.MouseUp
        {
            add => MouseUp += value;
            remove => MouseUp -= value;
        }

        event System.Windows.Input.QueryCursorEventHandler IEnterPassword.QueryCursor
        {
            add => QueryCursor += value;
            remove => QueryCursor -= value;
        }

        event System.Windows.QueryContinueDragEventHandler IEnterPassword.PreviewQueryContinueDrag
        {
            add => PreviewQueryContinueDrag += value;
            remove => PreviewQueryContinueDrag -= value;
        }

        event System.Windows.QueryContinueDragEventHandler IEnterPassword.QueryContinueDrag
        {
            add => QueryContinueDrag += value;
            remove => QueryContinueDrag -= value;
        }

        event System.Windows.GiveFeedbackEventHandler IEnterPassword.PreviewGiveFeedback
        {
            add => PreviewGiveFeedback += value;
            remove => PreviewGiveFeedback -= value;
        }

        event System.Windows.GiveFeedbackEventHandler IEnterPassword.GiveFeedback
        {
            add => GiveFeedback += value;
            remove => GiveFeedback -= value;
        }

        event System.Windows.DragEventHandler IEnterPassword.PreviewDragEnter
        {
            add => PreviewDragEnter += value;
            remove => PreviewDragEnter -= value;
        }

        event System.Windows.DragEventHandler IEnterPassword.DragEnter
        {
            add => DragEnter += value;
            remove => DragEnter -= value;
        }

        event System.Windows.DragEventHandler IEnterPassword.PreviewDragOver
        {
            add => PreviewDragOver += value;
            remove => PreviewDragOver -= value;
        }

        event System.Windows.DragEventHandler IEnterPassword.DragOver
        {
            add => DragOver += value;
            remove => DragOver -= value;
        }

        event System.Windows.DragEventHandler IEnterPassword.PreviewDragLeave
        {
            add => PreviewDragLeave += value;
            remove => PreviewDragLeave -= value;
        }

        event System.Windows.DragEventHandler IEnterPassword.DragLeave
        {
            add => DragLeave += value;
            remove => DragLeave -= value;
        }

        event System.Windows.DragEventHandler IEnterPassword.PreviewDrop
        {
            add => PreviewDrop += value;
            remove => PreviewDrop -= value;
        }

        event System.Windows.DragEventHandler IEnterPassword.Drop
        {
            add => Drop += value;
            remove => Drop -= value;
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> IEnterPassword.PreviewTouchDown
        {
            add => PreviewTouchDown += value;
            remove => PreviewTouchDown -= value;
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> IEnterPassword.TouchDown
        {
            add => TouchDown += value;
            remove => TouchDown -= value;
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> IEnterPassword.PreviewTouchMove
        {
            add => PreviewTouchMove += value;
            remove => PreviewTouchMove -= value;
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> IEnterPassword.TouchMove
        {
            add => TouchMove += value;
            remove => TouchMove -= value;
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> IEnterPassword.PreviewTouchUp
        {
            add => PreviewTouchUp += value;
            remove => PreviewTouchUp -= value;
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> IEnterPassword.TouchUp
        {
            add => TouchUp += value;
            remove => TouchUp -= value;
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> IEnterPassword.GotTouchCapture
        {
            add => GotTouchCapture += value;
            remove => GotTouchCapture -= value;
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> IEnterPassword.LostTouchCapture
        {
            add => LostTouchCapture += value;
            remove => LostTouchCapture -= value;
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> IEnterPassword.TouchEnter
        {
            add => TouchEnter += value;
            remove => TouchEnter -= value;
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> IEnterPassword.TouchLeave
        {
            add => TouchLeave += value;
            remove => TouchLeave -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsMouseDirectlyOverChanged
        {
            add => IsMouseDirectlyOverChanged += value;
            remove => IsMouseDirectlyOverChanged -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsKeyboardFocusWithinChanged
        {
            add => IsKeyboardFocusWithinChanged += value;
            remove => IsKeyboardFocusWithinChanged -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsMouseCapturedChanged
        {
            add => IsMouseCapturedChanged += value;
            remove => IsMouseCapturedChanged -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsMouseCaptureWithinChanged
        {
            add => IsMouseCaptureWithinChanged += value;
            remove => IsMouseCaptureWithinChanged -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsStylusDirectlyOverChanged
        {
            add => IsStylusDirectlyOverChanged += value;
            remove => IsStylusDirectlyOverChanged -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsStylusCapturedChanged
        {
            add => IsStylusCapturedChanged += value;
            remove => IsStylusCapturedChanged -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsStylusCaptureWithinChanged
        {
            add => IsStylusCaptureWithinChanged += value;
            remove => IsStylusCaptureWithinChanged -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsKeyboardFocusedChanged
        {
            add => IsKeyboardFocusedChanged += value;
            remove => IsKeyboardFocusedChanged -= value;
        }

        event EventHandler IEnterPassword.LayoutUpdated
        {
            add => LayoutUpdated += value;
            remove => LayoutUpdated -= value;
        }

        event System.Windows.RoutedEventHandler IEnterPassword.GotFocus
        {
            add => GotFocus += value;
            remove => GotFocus -= value;
        }

        event System.Windows.RoutedEventHandler IEnterPassword.LostFocus
        {
            add => LostFocus += value;
            remove => LostFocus -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsEnabledChanged
        {
            add => IsEnabledChanged += value;
            remove => IsEnabledChanged -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsHitTestVisibleChanged
        {
            add => IsHitTestVisibleChanged += value;
            remove => IsHitTestVisibleChanged -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.IsVisibleChanged
        {
            add => IsVisibleChanged += value;
            remove => IsVisibleChanged -= value;
        }

        event System.Windows.DependencyPropertyChangedEventHandler IEnterPassword.FocusableChanged
        {
            add => FocusableChanged += value;
            remove => FocusableChanged -= value;
        }

        /// <summary>
        /// Manipulation events are raised only when IsManipulationEnabled, exposed above, is true.
        /// </summary>
        event System.EventHandler<System.Windows.Input.ManipulationStartingEventArgs>
            IEnterPassword.ManipulationStarting
        {
            add => ManipulationStarting += value;
            remove => ManipulationStarting -= value;
        }

        event System.EventHandler<System.Windows.Input.ManipulationStartedEventArgs> IEnterPassword.ManipulationStarted
        {
            add => ManipulationStarted += value;
            remove => ManipulationStarted -= value;
        }

        event System.EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> IEnterPassword.ManipulationDelta
        {
            add => ManipulationDelta += value;
            remove => ManipulationDelta -= value;
        }

        event System.EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs>
            IEnterPassword.ManipulationInertiaStarting
        {
            add => ManipulationInertiaStarting += value;
            remove => ManipulationInertiaStarting -= value;
        }

        event System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>
            IEnterPassword.ManipulationBoundaryFeedback
        {
            add => ManipulationBoundaryFeedback += value;
            remove => ManipulationBoundaryFeedback -= value;
        }

        event System.EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> IEnterPassword.ManipulationCompleted
        {
            add => ManipulationCompleted += value;
            remove => ManipulationCompleted -= value;
        }

        /// <summary>
        /// Visual-tree relationship checks on the window itself; as a root window it has no visual
        /// ancestor.
        /// </summary>
        bool IEnterPassword.IsAncestorOf(System.Windows.DependencyObject descendant) => IsAncestorOf(descendant);

        bool IEnterPassword.IsDescendantOf(System.Windows.DependencyObject ancestor) => IsDescendantOf(ancestor);

        System.Windows.DependencyObject IEnterPassword.FindCommonVisualAncestor(System.Windows.DependencyObject otherVisual) =>
            FindCommonVisualAncestor(otherVisual);

        /// <summary>
        /// Returns the transform that maps this window's coordinates into the ancestor's; it throws
        /// if the argument is not actually an ancestor.
        /// </summary>
        System.Windows.Media.GeneralTransform IEnterPassword.TransformToAncestor(System.Windows.Media.Visual ancestor) =>
            TransformToAncestor(ancestor);

        /// <summary>
        /// The Visual3D overload returns a 2D-to-3D transform and has the same ancestor
        /// requirement.
        /// </summary>
        System.Windows.Media.Media3D.GeneralTransform2DTo3D IEnterPassword.TransformToAncestor(System.Windows.Media.Media3D.Visual3D ancestor) =>
            TransformToAncestor(ancestor);

        System.Windows.Media.GeneralTransform IEnterPassword.TransformToDescendant(System.Windows.Media.Visual descendant) =>
            TransformToDescendant(descendant);

        System.Windows.Media.GeneralTransform IEnterPassword.TransformToVisual(System.Windows.Media.Visual visual) =>
            TransformToVisual(visual);

        /// <summary>
        /// Screen conversions need the window to be presented; before that WPF has no source to
        /// convert against and throws.
        /// </summary>
        System.Windows.Point IEnterPassword.PointToScreen(System.Windows.Point point) => PointToScreen(point);

        System.Windows.Point IEnterPassword.PointFromScreen(System.Windows.Point point) => PointFromScreen(point);

        object IEnterPassword.GetValue(System.Windows.DependencyProperty dp) => GetValue(dp);

        /// <summary>
        /// SetValue replaces the local value, while SetCurrentValue changes the effective value
        /// without removing an existing binding or local source.
        /// </summary>
        void IEnterPassword.SetValue(System.Windows.DependencyProperty dp, object value) => SetValue(dp, value);

        void IEnterPassword.SetCurrentValue(System.Windows.DependencyProperty dp, object value) =>
            SetCurrentValue(dp, value);

        /// <summary>
        /// The DependencyPropertyKey overloads write and clear read-only dependency properties, and
        /// callers need the key to do so.
        /// </summary>
        void IEnterPassword.SetValue(System.Windows.DependencyPropertyKey key, object value) => SetValue(key, value);

        void IEnterPassword.ClearValue(System.Windows.DependencyProperty dp) => ClearValue(dp);

        void IEnterPassword.ClearValue(System.Windows.DependencyPropertyKey key) => ClearValue(key);

        void IEnterPassword.CoerceValue(System.Windows.DependencyProperty dp) => CoerceValue(dp);

        void IEnterPassword.InvalidateProperty(System.Windows.DependencyProperty dp) => InvalidateProperty(dp);

        /// <summary>
        /// ReadLocalValue returns only a locally set value, or DependencyProperty.UnsetValue if
        /// none, not a styled or inherited one.
        /// </summary>
        object IEnterPassword.ReadLocalValue(System.Windows.DependencyProperty dp) => ReadLocalValue(dp);

        System.Windows.LocalValueEnumerator IEnterPassword.GetLocalValueEnumerator() => GetLocalValueEnumerator();

        /// <summary>
        /// CheckAccess returns false off the UI thread, whereas VerifyAccess throws instead; use
        /// either before touching members above from another thread.
        /// </summary>
        bool IEnterPassword.CheckAccess() => CheckAccess();

        void IEnterPassword.VerifyAccess() => VerifyAccess();

        /// <summary>
        /// Rejects the prompt. Assigning false makes the caller's ShowDialog return false, and like
        /// every DialogResult assignment it requires the window to have been opened modally.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult on a modal window already starts closing it; the Close call
            // that follows ends the window in either case.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Validates in three stages, and each failure sends an alert through MessageBus and leaves
        /// the window open. There is no attempt limit, so the user can retry any number of times.
        /// Only after a match does the optional change-password dialog run and DialogResult become
        /// true.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // IsNullOrWhiteSpace rejects an empty box or one holding only spaces. Here the input
            // is not cleared and focus is not moved, unlike the mismatch branches below.
            if (string.IsNullOrWhiteSpace(tbPassword.Password))
                MessageBus.Send(new ShowAlertMessage() {Message = "Please enter password."});
            else
            {
                // The flag chooses the reference value. In test mode only
                // ConfigFields.TestModeSecurity is accepted, and otherwise only
                // ConfigFields.security; the other value is never consulted.
                if (_easyIntegrator.IsTestModeSecurity)
                {
                    // string.Equals is ordinal and case-sensitive, with no trimming. If
                    // TestModeSecurity is "Abc1", typing "abc1" or "Abc1 " fails and only "Abc1"
                    // passes. A null configured value would throw a NullReferenceException here
                    // instead of showing an alert.
                    if (!_easyIntegrator.ConfigFields.TestModeSecurity.Equals(tbPassword.Password))
                    {
                        // The mismatch path clears the box and refocuses it for retry, then
                        // returns before DialogResult is touched, so the modal dialog stays open.
                        MessageBus.Send(new ShowAlertMessage() {Message = "Invalid password."});
                        tbPassword.Clear();
                        tbPassword.Focus();
                        return;
                    }
                }
                else if (!_easyIntegrator.ConfigFields.security.Equals(tbPassword.Password))
                {
                    // Same retry handling as the test-mode branch, with the same exact-match
                    // comparison against ConfigFields.security.
                    MessageBus.Send(new ShowAlertMessage() {Message = "Invalid password."});
                    tbPassword.Clear();
                    tbPassword.Focus();
                    return;
                }

                // IsChecked is a nullable bool, and .Value throws if the checkbox is ever in the
                // indeterminate null state. The checkbox is hidden but still read in test mode, so
                // its markup default decides whether the change dialog opens there.
                if (cbChangePassword.IsChecked.Value)
                {
                    // SetupNewPassword is created without the integrator and shown modally, so
                    // this handler waits until it closes. Its result is ignored, and the prompt is
                    // accepted whether or not a new password was set.
                    SetupNewPassword setupNewPassword = new SetupNewPassword();
                    setupNewPassword.ShowDialog();
                }

                // Runs only after any change-password dialog has closed, so the caller's
                // ShowDialog returns true strictly after that step.
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Lets the borderless area of the window be dragged. The ChangedButton check keeps
        /// DragMove from being called for right or middle presses, where it would throw because the
        /// left button is not down.
        /// </summary>
        private void EnterPassword_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Holds no resources and does nothing. Disposing does not close or hide the window, so
        /// callers still need Close.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Runs once the window has been loaded and laid out, so
        /// WindowsHelper.ForceForegroundWindow receives a window that is already on screen.
        /// </summary>
        private void EnterPassword_OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowsHelper.ForceForegroundWindow(this);
        }
    }
}
