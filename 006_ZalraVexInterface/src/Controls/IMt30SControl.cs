/*
 * Describes the PAX MT30-S settings panel as one object: the device-panel calls it inherits from
 * IDeviceControl, Save, UpdateSelectedDeviceState and Dispose, together with a WPF control's
 * surface. The control members let a host place the panel in its visual tree, size and style it,
 * bind it to data, listen to routed input and layout events and read or set dependency properties.
 * The panel is a DispatcherObject, so most members must be called on the thread that owns
 * Dispatcher. A typical round is to add the panel to a host, let Loaded fire, then call Save when
 * the host commits and Dispose when the panel is dropped.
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
    /// The PAX MT30-S settings panel: the device-control calls and the WPF surface the panel exposes.
    /// </summary>
    public interface IMt30SControl : IDeviceControl
    {
        /// <summary>
        /// True when the panel's Content is not null; it changes as soon as content is assigned,
        /// before any layout.
        /// </summary>
        bool HasContent { get; }
        /// <summary>
        /// When ContentTemplate is set it is used and ContentTemplateSelector is ignored; the
        /// selector only chooses a template when no template is given.
        /// </summary>
        DataTemplate ContentTemplate { get; set; }
        DataTemplateSelector ContentTemplateSelector { get; set; }
        /// <summary>
        /// Applies only when the content is shown as text, for example a format string such as
        /// "{0:N2}" for a number; it has no effect on content that is a UI element.
        /// </summary>
        string ContentStringFormat { get; set; }
        System.Windows.Media.Brush BorderBrush { get; set; }
        Thickness BorderThickness { get; set; }
        System.Windows.Media.Brush Background { get; set; }
        System.Windows.Media.Brush Foreground { get; set; }
        System.Windows.Media.FontFamily FontFamily { get; set; }
        double FontSize { get; set; }
        FontStretch FontStretch { get; set; }
        FontStyle FontStyle { get; set; }
        FontWeight FontWeight { get; set; }
        HorizontalAlignment HorizontalContentAlignment { get; set; }
        VerticalAlignment VerticalContentAlignment { get; set; }
        int TabIndex { get; set; }
        bool IsTabStop { get; set; }
        Thickness Padding { get; set; }
        /// <summary>
        /// The ControlTemplate defines the panel's visual tree; changing it rebuilds that tree on
        /// the next ApplyTemplate or layout pass.
        /// </summary>
        System.Windows.Controls.ControlTemplate Template { get; set; }
        System.Windows.Style Style { get; set; }
        bool OverridesDefaultStyle { get; set; }
        bool UseLayoutRounding { get; set; }
        TriggerCollection Triggers { get; }
        DependencyObject TemplatedParent { get; }
        ResourceDictionary Resources { get; set; }
        /// <summary>
        /// Inherited down the element tree, so a binding inside the panel without its own source
        /// resolves against this object; setting it here overrides the inherited value.
        /// </summary>
        object DataContext { get; set; }
        System.Windows.Data.BindingGroup BindingGroup { get; set; }
        System.Windows.Markup.XmlLanguage Language { get; set; }
        object Tag { get; set; }
        System.Windows.Input.InputScope InputScope { get; set; }
        /// <summary>
        /// Holds the size from the last layout pass; it is 0 before the panel has been arranged, so
        /// reading it right after creation gives no usable size.
        /// </summary>
        double ActualWidth { get; }
        double ActualHeight { get; }
        System.Windows.Media.Transform LayoutTransform { get; set; }
        /// <summary>
        /// When MinWidth is larger than MaxWidth, MinWidth wins; with MinWidth 200 and MaxWidth 150
        /// the panel is laid out 200 wide. The heights follow the same rule.
        /// </summary>
        double MinWidth { get; set; }
        double MaxWidth { get; set; }
        double MinHeight { get; set; }
        double MaxHeight { get; set; }
        FlowDirection FlowDirection { get; set; }
        Thickness Margin { get; set; }
        HorizontalAlignment HorizontalAlignment { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
        System.Windows.Style FocusVisualStyle { get; set; }
        System.Windows.Input.Cursor Cursor { get; set; }
        bool ForceCursor { get; set; }
        /// <summary>
        /// IsInitialized becomes true when initialization ends, before the panel is on screen;
        /// IsLoaded needs the panel to be in a rendered tree.
        /// </summary>
        bool IsInitialized { get; }
        bool IsLoaded { get; }
        object ToolTip { get; set; }
        System.Windows.Controls.ContextMenu ContextMenu { get; set; }
        /// <summary>
        /// The logical parent, null until the panel is added to a container and null again after it
        /// is removed.
        /// </summary>
        DependencyObject Parent { get; }
        System.Windows.Input.InputBindingCollection InputBindings { get; }
        System.Windows.Input.CommandBindingCollection CommandBindings { get; }
        bool AllowDrop { get; set; }
        /// <summary>
        /// Written by Measure and read by the parent during Arrange; it is meaningless while
        /// IsMeasureValid is false.
        /// </summary>
        Size DesiredSize { get; }
        bool IsMeasureValid { get; }
        bool IsArrangeValid { get; }
        Size RenderSize { get; set; }
        System.Windows.Media.Transform RenderTransform { get; set; }
        Point RenderTransformOrigin { get; set; }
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
        /// Hidden keeps the panel's space in the layout, Collapsed gives it up; both stop rendering
        /// and input.
        /// </summary>
        Visibility Visibility { get; set; }
        bool ClipToBounds { get; set; }
        System.Windows.Media.Geometry Clip { get; set; }
        bool SnapsToDevicePixels { get; set; }
        bool IsFocused { get; }
        /// <summary>
        /// Write-only access to IsEnabled: the host can turn the panel's input on or off, but
        /// cannot read IsEnabled back through this interface.
        /// </summary>
        void set_IsEnabled(bool value);
        bool IsHitTestVisible { get; set; }
        /// <summary>
        /// Computed rather than set: it is true only when Visibility is Visible and every ancestor
        /// is visible and the panel is in a displayed tree.
        /// </summary>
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
        /// From another thread, reach the panel only through Invoke or BeginInvoke on this
        /// Dispatcher.
        /// </summary>
        System.Windows.Threading.Dispatcher Dispatcher { get; }
        event System.Windows.Input.MouseButtonEventHandler PreviewMouseDoubleClick;
        event System.Windows.Input.MouseButtonEventHandler MouseDoubleClick;
        bool ShouldSerializeStyle();
        /// <summary>
        /// Returns true only when this call built the template's visual tree; false when the tree
        /// already existed or no template applies.
        /// </summary>
        bool ApplyTemplate();
        void BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard);
        void BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard, System.Windows.Media.Animation.HandoffBehavior handoffBehavior);
        void BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard, System.Windows.Media.Animation.HandoffBehavior handoffBehavior, bool isControllable);
        bool ShouldSerializeTriggers();
        bool ShouldSerializeResources();
        object FindResource(object resourceKey);
        object TryFindResource(object resourceKey);
        void SetResourceReference(System.Windows.DependencyProperty dp, object name);
        System.Windows.Data.BindingExpression GetBindingExpression(System.Windows.DependencyProperty dp);
        /// <summary>
        /// Attaches a binding to the property and returns its expression; a later SetValue on the
        /// same property replaces the binding.
        /// </summary>
        System.Windows.Data.BindingExpressionBase SetBinding(System.Windows.DependencyProperty dp, System.Windows.Data.BindingBase binding);
        System.Windows.Data.BindingExpression SetBinding(System.Windows.DependencyProperty dp, string path);
        void BringIntoView();
        void BringIntoView(Rect targetRectangle);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
        /// <summary>
        /// Looks up an element registered under this name in the panel's namescope and returns null
        /// when none is found.
        /// </summary>
        object FindName(string name);
        void UpdateDefaultStyle();
        event EventHandler<System.Windows.Data.DataTransferEventArgs> TargetUpdated;
        event EventHandler<System.Windows.Data.DataTransferEventArgs> SourceUpdated;
        event System.Windows.DependencyPropertyChangedEventHandler DataContextChanged;
        event System.Windows.RequestBringIntoViewEventHandler RequestBringIntoView;
        event System.Windows.SizeChangedEventHandler SizeChanged;
        event System.EventHandler Initialized;
        /// <summary>
        /// Loaded and Unloaded can fire more than once, each time the panel enters or leaves a
        /// rendered tree, so handlers for them should tolerate repeats.
        /// </summary>
        event System.Windows.RoutedEventHandler Loaded;
        event System.Windows.RoutedEventHandler Unloaded;
        event System.Windows.Controls.ToolTipEventHandler ToolTipOpening;
        event System.Windows.Controls.ToolTipEventHandler ToolTipClosing;
        event System.Windows.Controls.ContextMenuEventHandler ContextMenuOpening;
        event System.Windows.Controls.ContextMenuEventHandler ContextMenuClosing;
        bool ShouldSerializeInputBindings();
        bool ShouldSerializeCommandBindings();
        void AddHandler(System.Windows.RoutedEvent routedEvent, Delegate handler, bool handledEventsToo);
        void AddToEventRoute(System.Windows.EventRoute route, System.Windows.RoutedEventArgs e);
        void InvalidateMeasure();
        void InvalidateArrange();
        void InvalidateVisual();
        /// <summary>
        /// Measure comes first and yields DesiredSize; Arrange then fixes the final position and
        /// size, after which ActualWidth and ActualHeight are valid.
        /// </summary>
        void Measure(Size availableSize);
        void Arrange(Rect finalRect);
        void UpdateLayout();
        Point TranslatePoint(Point point, System.Windows.UIElement relativeTo);
        System.Windows.IInputElement InputHitTest(Point point);
        bool CaptureTouch(System.Windows.Input.TouchDevice touchDevice);
        bool ReleaseTouchCapture(System.Windows.Input.TouchDevice touchDevice);
        void ReleaseAllTouchCaptures();
        event System.Windows.Input.MouseButtonEventHandler PreviewMouseDown;
        event System.Windows.Input.MouseButtonEventHandler MouseDown;
        event System.Windows.Input.MouseButtonEventHandler PreviewMouseUp;
        event System.Windows.Input.MouseButtonEventHandler MouseUp;
        event System.Windows.Input.QueryCursorEventHandler QueryCursor;
        event System.Windows.QueryContinueDragEventHandler PreviewQueryContinueDrag;
        event System.Windows.QueryContinueDragEventHandler QueryContinueDrag;
        event System.Windows.GiveFeedbackEventHandler PreviewGiveFeedback;
        event System.Windows.GiveFeedbackEventHandler GiveFeedback;
        event System.Windows.DragEventHandler PreviewDragEnter;
        event System.Windows.DragEventHandler DragEnter;
        event System.Windows.DragEventHandler PreviewDragOver;
        event System.Windows.DragEventHandler DragOver;
        event System.Windows.DragEventHandler PreviewDragLeave;
        event System.Windows.DragEventHandler DragLeave;
        event System.Windows.DragEventHandler PreviewDrop;
        event System.Windows.DragEventHandler Drop;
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
        event System.Windows.DependencyPropertyChangedEventHandler IsMouseDirectlyOverChanged;
        event System.Windows.DependencyPropertyChangedEventHandler IsKeyboardFocusWithinChanged;
        event System.Windows.DependencyPropertyChangedEventHandler IsMouseCapturedChanged;
        event System.Windows.DependencyPropertyChangedEventHandler IsMouseCaptureWithinChanged;
        event System.Windows.DependencyPropertyChangedEventHandler IsStylusDirectlyOverChanged;
        event System.Windows.DependencyPropertyChangedEventHandler IsStylusCapturedChanged;
        event System.Windows.DependencyPropertyChangedEventHandler IsStylusCaptureWithinChanged;
        event System.Windows.DependencyPropertyChangedEventHandler IsKeyboardFocusedChanged;
        event System.EventHandler LayoutUpdated;
        event System.Windows.RoutedEventHandler GotFocus;
        event System.Windows.RoutedEventHandler LostFocus;
        event System.Windows.DependencyPropertyChangedEventHandler IsEnabledChanged;
        event System.Windows.DependencyPropertyChangedEventHandler IsHitTestVisibleChanged;
        event System.Windows.DependencyPropertyChangedEventHandler IsVisibleChanged;
        event System.Windows.DependencyPropertyChangedEventHandler FocusableChanged;
        event System.EventHandler<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting;
        event System.EventHandler<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted;
        event System.EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta;
        event System.EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting;
        event System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback;
        event System.EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted;
        bool IsAncestorOf(System.Windows.DependencyObject descendant);
        bool IsDescendantOf(System.Windows.DependencyObject ancestor);
        DependencyObject FindCommonVisualAncestor(System.Windows.DependencyObject otherVisual);
        System.Windows.Media.GeneralTransform TransformToAncestor(System.Windows.Media.Visual ancestor);
        System.Windows.Media.Media3D.GeneralTransform2DTo3D TransformToAncestor(System.Windows.Media.Media3D.Visual3D ancestor);
        System.Windows.Media.GeneralTransform TransformToDescendant(System.Windows.Media.Visual descendant);
        System.Windows.Media.GeneralTransform TransformToVisual(System.Windows.Media.Visual visual);
        /// <summary>
        /// Throws InvalidOperationException while the panel is not connected to a
        /// PresentationSource, such as before its host window is shown.
        /// </summary>
        Point PointToScreen(Point point);
        Point PointFromScreen(Point point);
        object GetValue(System.Windows.DependencyProperty dp);
        void SetValue(System.Windows.DependencyProperty dp, object value);
        /// <summary>
        /// Sets the effective value while any existing binding or style source stays in force,
        /// unlike SetValue, which replaces them.
        /// </summary>
        void SetCurrentValue(System.Windows.DependencyProperty dp, object value);
        void SetValue(System.Windows.DependencyPropertyKey key, object value);
        void ClearValue(System.Windows.DependencyProperty dp);
        void ClearValue(System.Windows.DependencyPropertyKey key);
        void CoerceValue(System.Windows.DependencyProperty dp);
        void InvalidateProperty(System.Windows.DependencyProperty dp);
        object ReadLocalValue(System.Windows.DependencyProperty dp);
        System.Windows.LocalValueEnumerator GetLocalValueEnumerator();
        /// <summary>
        /// CheckAccess reports whether the calling thread owns Dispatcher; VerifyAccess throws
        /// InvalidOperationException when it does not.
        /// </summary>
        bool CheckAccess();
        void VerifyAccess();
    }
}
