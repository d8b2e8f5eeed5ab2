/*
 * Declares the certificate prompt's own SetComponents call together with members whose names and
 * signatures match those of WPF's Window and its base classes (Control, FrameworkElement,
 * UIElement, Visual, DependencyObject, DispatcherObject), plus IDisposable. Code holding an
 * ICertificateAcceptance can fill, place, style, show and close the prompt and hook its input and
 * lifecycle events without naming the concrete window class. The usual sequence is SetComponents,
 * then placement such as Owner and WindowStartupLocation, then ShowDialog. As with any WPF object,
 * the members are meant to be used on the thread that owns Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using FontStyle = System.Windows.FontStyle;
using FontFamily = System.Windows.Media.FontFamily;
using Brush = System.Windows.Media.Brush;
using Cursor = System.Windows.Input.Cursor;
using FlowDirection = System.Windows.FlowDirection;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace ZalraVex.Interface
{
    /// <summary>
    /// The window asking the user to accept a server certificate: SetComponents fills it, ShowDialog returns the answer.
    /// </summary>
    public interface ICertificateAcceptance : IDisposable
    {
        /// <summary>
        /// All the prompt's details arrive in this one call. The arguments bind by position, and
        /// two bools and several strings sit side by side, so swapping issuer with header or
        /// isCritical with notTrusted still compiles and only shows up as wrong text or state on
        /// screen.
        /// </summary>
        void SetComponents(bool isCritical, string issuer, string header, bool notTrusted, string host, int port, DateTime date);
        /// <summary>
        /// In WPF, Show returns at once and yields no answer. Use ShowDialog when the caller must
        /// wait for the user's choice.
        /// </summary>
        void Show();
        void Hide();
        /// <summary>
        /// Once a WPF window is closed, it cannot be shown again. Calling Show or ShowDialog
        /// afterwards throws InvalidOperationException, so a fresh instance is needed for a second
        /// prompt.
        /// </summary>
        void Close();
        /// <summary>
        /// WPF's DragMove throws InvalidOperationException unless the left mouse button is down. It
        /// belongs in a handler of a press event such as MouseDown.
        /// </summary>
        void DragMove();
        /// <summary>
        /// WPF blocks here until the window closes. It then returns the DialogResult that was set:
        /// true or false, or null when the window was closed without one.
        /// </summary>
        bool? ShowDialog();
        bool Activate();
        System.Windows.Shell.TaskbarItemInfo TaskbarItemInfo { get; set; }
        /// <summary>
        /// WPF allows transparency only with WindowStyle None. Changing it after the window has
        /// been shown throws InvalidOperationException.
        /// </summary>
        bool AllowsTransparency { get; set; }
        System.Windows.Media.ImageSource Icon { get; set; }
        System.Windows.SizeToContent SizeToContent { get; set; }
        double Top { get; set; }
        double Left { get; set; }
        System.Windows.Rect RestoreBounds { get; }
        /// <summary>
        /// WPF reads this only when the window first opens. CenterOwner depends on Owner being set
        /// beforehand.
        /// </summary>
        WindowStartupLocation WindowStartupLocation { get; set; }
        bool ShowInTaskbar { get; set; }
        bool IsActive { get; }
        /// <summary>
        /// WPF throws InvalidOperationException if the owner is this window itself or a window that
        /// has not yet been shown. An owned window stays above its owner.
        /// </summary>
        Window Owner { get; set; }
        WindowCollection OwnedWindows { get; }
        /// <summary>
        /// On a window opened with ShowDialog, setting this closes it and becomes ShowDialog's
        /// return value. Setting it on a window opened with Show throws InvalidOperationException.
        /// </summary>
        bool? DialogResult { get; set; }
        WindowStyle WindowStyle { get; set; }
        WindowState WindowState { get; set; }
        ResizeMode ResizeMode { get; set; }
        bool Topmost { get; set; }
        bool ShowActivated { get; set; }
        bool HasContent { get; }
        DataTemplate ContentTemplate { get; set; }
        DataTemplateSelector ContentTemplateSelector { get; set; }
        string ContentStringFormat { get; set; }
        System.Windows.Media.Brush BorderBrush { get; set; }
        Thickness BorderThickness { get; set; }
        System.Windows.Media.Brush Background { get; set; }
        System.Windows.Media.Brush Foreground { get; set; }
        System.Windows.Media.FontFamily FontFamily { get; set; }
        double FontSize { get; set; }
        System.Windows.FontStretch FontStretch { get; set; }
        System.Windows.FontStyle FontStyle { get; set; }
        System.Windows.FontWeight FontWeight { get; set; }
        HorizontalAlignment HorizontalContentAlignment { get; set; }
        VerticalAlignment VerticalContentAlignment { get; set; }
        int TabIndex { get; set; }
        bool IsTabStop { get; set; }
        Thickness Padding { get; set; }
        ControlTemplate Template { get; set; }
        Style Style { get; set; }
        bool OverridesDefaultStyle { get; set; }
        bool UseLayoutRounding { get; set; }
        TriggerCollection Triggers { get; }
        DependencyObject TemplatedParent { get; }
        ResourceDictionary Resources { get; set; }
        object DataContext { get; set; }
        System.Windows.Data.BindingGroup BindingGroup { get; set; }
        System.Windows.Markup.XmlLanguage Language { get; set; }
        object Tag { get; set; }
        System.Windows.Input.InputScope InputScope { get; set; }
        /// <summary>
        /// ActualWidth and ActualHeight stay 0 until a layout pass has run. Before that, read Width
        /// or DesiredSize instead.
        /// </summary>
        double ActualWidth { get; }
        double ActualHeight { get; }
        System.Windows.Media.Transform LayoutTransform { get; set; }
        double MinWidth { get; set; }
        double MaxWidth { get; set; }
        double MinHeight { get; set; }
        double MaxHeight { get; set; }
        System.Windows.FlowDirection FlowDirection { get; set; }
        Thickness Margin { get; set; }
        HorizontalAlignment HorizontalAlignment { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
        Style FocusVisualStyle { get; set; }
        System.Windows.Input.Cursor Cursor { get; set; }
        bool ForceCursor { get; set; }
        bool IsInitialized { get; }
        bool IsLoaded { get; }
        object ToolTip { get; set; }
        System.Windows.Controls.ContextMenu ContextMenu { get; set; }
        DependencyObject Parent { get; }
        System.Windows.Input.InputBindingCollection InputBindings { get; }
        System.Windows.Input.CommandBindingCollection CommandBindings { get; }
        bool AllowDrop { get; set; }
        /// <summary>
        /// DesiredSize is filled in by Measure and stays zero until Measure has been called.
        /// </summary>
        Size DesiredSize { get; }
        bool IsMeasureValid { get; }
        bool IsArrangeValid { get; }
        Size RenderSize { get; set; }
        System.Windows.Media.Transform RenderTransform { get; set; }
        System.Windows.Point RenderTransformOrigin { get; set; }
        bool IsMouseCaptureWithin { get; }
        bool IsStylusCaptureWithin { get; }
        bool IsInputMethodEnabled { get; }
        double Opacity { get; set; }
        System.Windows.Media.Brush OpacityMask { get; set; }
        System.Windows.Media.Effects.BitmapEffect BitmapEffect { get; set; }
        System.Windows.Media.Effects.Effect Effect { get; set; }
        System.Windows.Media.Effects.BitmapEffectInput BitmapEffectInput { get; set; }
        System.Windows.Media.CacheMode CacheMode { get; set; }
        string Uid { get; set; }
        /// <summary>
        /// Hidden keeps the element's layout space, while Collapsed gives it up. IsVisible also
        /// takes the parents into account.
        /// </summary>
        Visibility Visibility { get; set; }
        bool ClipToBounds { get; set; }
        System.Windows.Media.Geometry Clip { get; set; }
        bool SnapsToDevicePixels { get; set; }
        bool IsFocused { get; }
        void set_IsEnabled(bool value);
        bool IsHitTestVisible { get; set; }
        bool IsVisible { get; }
        int PersistId { get; }
        bool IsManipulationEnabled { get; set; }
        bool AreAnyTouchesOver { get; }
        bool AreAnyTouchesDirectlyOver { get; }
        bool AreAnyTouchesCapturedWithin { get; }
        bool AreAnyTouchesCaptured { get; }
        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> TouchesCaptured { get; }
        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> TouchesCapturedWithin { get; }
        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> TouchesOver { get; }
        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> TouchesDirectlyOver { get; }
        System.Windows.DependencyObjectType DependencyObjectType { get; }
        bool IsSealed { get; }
        /// <summary>
        /// WPF objects belong to the thread that created them. Calls from another thread go through
        /// this dispatcher, for example Dispatcher.Invoke.
        /// </summary>
        System.Windows.Threading.Dispatcher Dispatcher { get; }
        event System.EventHandler SourceInitialized;
        event System.EventHandler Activated;
        event System.EventHandler Deactivated;
        event System.EventHandler StateChanged;
        event System.EventHandler LocationChanged;
        /// <summary>
        /// Closing runs before Closed. A handler that sets e.Cancel to true keeps the window open,
        /// and Closed is then not raised.
        /// </summary>
        event System.ComponentModel.CancelEventHandler Closing;
        event System.EventHandler Closed;
        event System.Windows.Input.MouseButtonEventHandler PreviewMouseDoubleClick;
        event System.Windows.Input.MouseButtonEventHandler MouseDoubleClick;
        /// <summary>
        /// The ShouldSerialize methods are used by XAML serialization. Each returns whether its
        /// property holds a value other than the default.
        /// </summary>
        bool ShouldSerializeStyle();
        bool ApplyTemplate();
        /// <summary>
        /// The three overloads add a handoff behavior and a controllable flag in turn. The shortest
        /// starts the storyboard with WPF's defaults.
        /// </summary>
        void BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard);
        void BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard, System.Windows.Media.Animation.HandoffBehavior handoffBehavior);
        void BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard, System.Windows.Media.Animation.HandoffBehavior handoffBehavior, bool isControllable);
        bool ShouldSerializeTriggers();
        bool ShouldSerializeResources();
        /// <summary>
        /// FindResource throws ResourceReferenceKeyNotFoundException when no dictionary up the tree
        /// holds the key. TryFindResource returns null in that case.
        /// </summary>
        object FindResource(object resourceKey);
        object TryFindResource(object resourceKey);
        void SetResourceReference(DependencyProperty dp, object name);
        System.Windows.Data.BindingExpression GetBindingExpression(DependencyProperty dp);
        /// <summary>
        /// The string overload builds a Binding from a property path and binds it against
        /// DataContext. The other overload accepts any BindingBase.
        /// </summary>
        System.Windows.Data.BindingExpressionBase SetBinding(DependencyProperty dp, System.Windows.Data.BindingBase binding);
        System.Windows.Data.BindingExpression SetBinding(DependencyProperty dp, string path);
        void BringIntoView();
        void BringIntoView(System.Windows.Rect targetRectangle);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
        /// <summary>
        /// FindName looks only in the current namescope and returns null when the name is not
        /// registered there.
        /// </summary>
        object FindName(string name);
        void UpdateDefaultStyle();
        event EventHandler<System.Windows.Data.DataTransferEventArgs> TargetUpdated;
        event EventHandler<System.Windows.Data.DataTransferEventArgs> SourceUpdated;
        event DependencyPropertyChangedEventHandler DataContextChanged;
        event System.Windows.RequestBringIntoViewEventHandler RequestBringIntoView;
        event SizeChangedEventHandler SizeChanged;
        event EventHandler Initialized;
        event RoutedEventHandler Loaded;
        event RoutedEventHandler Unloaded;
        event ToolTipEventHandler ToolTipOpening;
        event ToolTipEventHandler ToolTipClosing;
        event System.Windows.Controls.ContextMenuEventHandler ContextMenuOpening;
        event System.Windows.Controls.ContextMenuEventHandler ContextMenuClosing;
        bool ShouldSerializeInputBindings();
        bool ShouldSerializeCommandBindings();
        void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo);
        void AddToEventRoute(System.Windows.EventRoute route, RoutedEventArgs e);
        void InvalidateMeasure();
        void InvalidateArrange();
        void InvalidateVisual();
        /// <summary>
        /// WPF lays out in two passes: Measure sets DesiredSize, then Arrange places the element.
        /// UpdateLayout forces any pending passes to run now.
        /// </summary>
        void Measure(Size availableSize);
        void Arrange(Rect finalRect);
        void UpdateLayout();
        /// <summary>
        /// This converts a point in this element's coordinates into relativeTo's coordinates. WPF
        /// throws when the two elements do not share a visual tree.
        /// </summary>
        Point TranslatePoint(Point point, UIElement relativeTo);
        System.Windows.IInputElement InputHitTest(Point point);
        bool CaptureTouch(System.Windows.Input.TouchDevice touchDevice);
        bool ReleaseTouchCapture(System.Windows.Input.TouchDevice touchDevice);
        void ReleaseAllTouchCaptures();
        /// <summary>
        /// Each Preview event tunnels from the root down to the source before its bubbling
        /// counterpart runs. Marking it handled stops the bubbling event too, unless a handler was
        /// added with handledEventsToo.
        /// </summary>
        event System.Windows.Input.MouseButtonEventHandler PreviewMouseDown;
        event System.Windows.Input.MouseButtonEventHandler MouseDown;
        event System.Windows.Input.MouseButtonEventHandler PreviewMouseUp;
        event System.Windows.Input.MouseButtonEventHandler MouseUp;
        event System.Windows.Input.QueryCursorEventHandler QueryCursor;
        event QueryContinueDragEventHandler PreviewQueryContinueDrag;
        event QueryContinueDragEventHandler QueryContinueDrag;
        event GiveFeedbackEventHandler PreviewGiveFeedback;
        event GiveFeedbackEventHandler GiveFeedback;
        event DragEventHandler PreviewDragEnter;
        event DragEventHandler DragEnter;
        event DragEventHandler PreviewDragOver;
        event DragEventHandler DragOver;
        event DragEventHandler PreviewDragLeave;
        event DragEventHandler DragLeave;
        event DragEventHandler PreviewDrop;
        event DragEventHandler Drop;
        event EventHandler<System.Windows.Input.TouchEventArgs> PreviewTouchDown;
        event EventHandler<System.Windows.Input.TouchEventArgs> TouchDown;
        event EventHandler<System.Windows.Input.TouchEventArgs> PreviewTouchMove;
        event EventHandler<System.Windows.Input.TouchEventArgs> TouchMove;
        event EventHandler<System.Windows.Input.TouchEventArgs> PreviewTouchUp;
        event EventHandler<System.Windows.Input.TouchEventArgs> TouchUp;
        event EventHandler<System.Windows.Input.TouchEventArgs> GotTouchCapture;
        event EventHandler<System.Windows.Input.TouchEventArgs> LostTouchCapture;
        event EventHandler<System.Windows.Input.TouchEventArgs> TouchEnter;
        event EventHandler<System.Windows.Input.TouchEventArgs> TouchLeave;
        event DependencyPropertyChangedEventHandler IsMouseDirectlyOverChanged;
        event DependencyPropertyChangedEventHandler IsKeyboardFocusWithinChanged;
        event DependencyPropertyChangedEventHandler IsMouseCapturedChanged;
        event DependencyPropertyChangedEventHandler IsMouseCaptureWithinChanged;
        event DependencyPropertyChangedEventHandler IsStylusDirectlyOverChanged;
        event DependencyPropertyChangedEventHandler IsStylusCapturedChanged;
        event DependencyPropertyChangedEventHandler IsStylusCaptureWithinChanged;
        event DependencyPropertyChangedEventHandler IsKeyboardFocusedChanged;
        event EventHandler LayoutUpdated;
        event RoutedEventHandler GotFocus;
        event RoutedEventHandler LostFocus;
        event DependencyPropertyChangedEventHandler IsEnabledChanged;
        event DependencyPropertyChangedEventHandler IsHitTestVisibleChanged;
        event DependencyPropertyChangedEventHandler IsVisibleChanged;
        event DependencyPropertyChangedEventHandler FocusableChanged;
        event EventHandler<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting;
        event EventHandler<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted;
        event EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta;
        event EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting;
        event EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback;
        event EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted;
        bool IsAncestorOf(DependencyObject descendant);
        bool IsDescendantOf(DependencyObject ancestor);
        DependencyObject FindCommonVisualAncestor(DependencyObject otherVisual);
        System.Windows.Media.GeneralTransform TransformToAncestor(System.Windows.Media.Visual ancestor);
        /// <summary>
        /// This overload handles a 3D ancestor and returns a 2D-to-3D transform. It can return null
        /// when the mapping is not possible.
        /// </summary>
        System.Windows.Media.Media3D.GeneralTransform2DTo3D TransformToAncestor(System.Windows.Media.Media3D.Visual3D ancestor);
        System.Windows.Media.GeneralTransform TransformToDescendant(System.Windows.Media.Visual descendant);
        System.Windows.Media.GeneralTransform TransformToVisual(System.Windows.Media.Visual visual);
        /// <summary>
        /// In WPF, PointToScreen and PointFromScreen throw InvalidOperationException when the
        /// window has no presentation source, which is the case before it is shown.
        /// </summary>
        Point PointToScreen(Point point);
        Point PointFromScreen(Point point);
        object GetValue(DependencyProperty dp);
        void SetValue(DependencyProperty dp, object value);
        /// <summary>
        /// Unlike SetValue, SetCurrentValue changes the value without replacing an existing binding
        /// or style on the property.
        /// </summary>
        void SetCurrentValue(DependencyProperty dp, object value);
        /// <summary>
        /// This overload takes a DependencyPropertyKey and writes to read-only dependency
        /// properties.
        /// </summary>
        void SetValue(DependencyPropertyKey key, object value);
        void ClearValue(DependencyProperty dp);
        void ClearValue(DependencyPropertyKey key);
        /// <summary>
        /// Reruns the property's coerce callback against its current base value.
        /// </summary>
        void CoerceValue(DependencyProperty dp);
        void InvalidateProperty(DependencyProperty dp);
        /// <summary>
        /// Returns DependencyProperty.UnsetValue when the property has no local value, even if a
        /// style or an inherited value supplies one.
        /// </summary>
        object ReadLocalValue(DependencyProperty dp);
        LocalValueEnumerator GetLocalValueEnumerator();
        /// <summary>
        /// CheckAccess returns false on any thread other than the dispatcher's. VerifyAccess throws
        /// InvalidOperationException in the same case.
        /// </summary>
        bool CheckAccess();
        void VerifyAccess();
    }
}
