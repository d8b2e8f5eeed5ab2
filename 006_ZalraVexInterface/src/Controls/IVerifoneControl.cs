/*
 * Lets callers hold the VeriFone settings panel through an interface and still treat it as a WPF
 * element. Besides the IDeviceControl calls it inherits, it declares the content, appearance,
 * layout, input, binding, dependency-property and threading members of a WPF ContentControl under
 * the same names and signatures. A panel derived from ContentControl can therefore meet most of
 * these members with the public ones it already inherits. Hosts can size, style, bind, place and
 * listen to the panel without knowing its concrete class. As with any WPF element, calls belong on
 * the thread that owns its Dispatcher.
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
    /// The VeriFone 1000SE settings panel: the device-control calls and the WPF surface the panel exposes.
    /// </summary>
    public interface IVerifoneControl : IDeviceControl
    {
        /// <summary>
        /// The content members follow ContentControl. HasContent is read-only and reflects whether
        /// Content is set. ContentTemplate wins over ContentTemplateSelector when both are given.
        /// </summary>
        bool HasContent { get; }
        DataTemplate ContentTemplate { get; set; }
        System.Windows.Controls.DataTemplateSelector ContentTemplateSelector { get; set; }
        string ContentStringFormat { get; set; }
        /// <summary>
        /// Appearance values are dependency properties, so a Style or a template binding can set
        /// them as well as code. A local value set here takes precedence over a style setter.
        /// </summary>
        Brush BorderBrush { get; set; }
        Thickness BorderThickness { get; set; }
        Brush Background { get; set; }
        Brush Foreground { get; set; }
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
        /// Setting Template or Style does not build the visual tree at once. The tree is built at
        /// the next layout pass, or earlier when ApplyTemplate is called.
        /// </summary>
        System.Windows.Controls.ControlTemplate Template { get; set; }
        Style Style { get; set; }
        bool OverridesDefaultStyle { get; set; }
        bool UseLayoutRounding { get; set; }
        TriggerCollection Triggers { get; }
        DependencyObject TemplatedParent { get; }
        ResourceDictionary Resources { get; set; }
        /// <summary>
        /// DataContext inherits down the element tree, so bindings inside the panel resolve against
        /// it unless a child overrides it.
        /// </summary>
        object DataContext { get; set; }
        BindingGroup BindingGroup { get; set; }
        XmlLanguage Language { get; set; }
        object Tag { get; set; }
        InputScope InputScope { get; set; }
        /// <summary>
        /// ActualWidth and ActualHeight are only meaningful after a layout pass has arranged the
        /// element; before that they read 0.
        /// </summary>
        double ActualWidth { get; }
        double ActualHeight { get; }
        Transform LayoutTransform { get; set; }
        /// <summary>
        /// Min and Max clamp Width and Height during measure. A MinWidth above MaxWidth makes
        /// MinWidth win, as WPF applies the minimum last.
        /// </summary>
        double MinWidth { get; set; }
        double MaxWidth { get; set; }
        double MinHeight { get; set; }
        double MaxHeight { get; set; }
        FlowDirection FlowDirection { get; set; }
        Thickness Margin { get; set; }
        HorizontalAlignment HorizontalAlignment { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
        Style FocusVisualStyle { get; set; }
        Cursor Cursor { get; set; }
        bool ForceCursor { get; set; }
        /// <summary>
        /// IsInitialized turns true when initialisation ends, before Loaded. IsLoaded turns true
        /// once the element is in a loaded tree, and Loaded and Unloaded are raised around that
        /// change.
        /// </summary>
        bool IsInitialized { get; }
        bool IsLoaded { get; }
        object ToolTip { get; set; }
        System.Windows.Controls.ContextMenu ContextMenu { get; set; }
        DependencyObject Parent { get; }
        InputBindingCollection InputBindings { get; }
        CommandBindingCollection CommandBindings { get; }
        bool AllowDrop { get; set; }
        /// <summary>
        /// DesiredSize is what the last Measure produced and RenderSize what the last Arrange
        /// produced. Both go stale after InvalidateMeasure or InvalidateArrange until layout runs
        /// again.
        /// </summary>
        Size DesiredSize { get; }
        bool IsMeasureValid { get; }
        bool IsArrangeValid { get; }
        Size RenderSize { get; set; }
        Transform RenderTransform { get; set; }
        Point RenderTransformOrigin { get; set; }
        bool IsMouseCaptureWithin { get; }
        bool IsStylusCaptureWithin { get; }
        bool IsInputMethodEnabled { get; }
        /// <summary>
        /// Opacity runs from 0 (fully transparent) to 1 (fully opaque) and multiplies with the
        /// opacity of ancestors, so 0.5 inside a 0.5 parent draws at 0.25.
        /// </summary>
        double Opacity { get; set; }
        Brush OpacityMask { get; set; }
        System.Windows.Media.Effects.BitmapEffect BitmapEffect { get; set; }
        System.Windows.Media.Effects.Effect Effect { get; set; }
        System.Windows.Media.Effects.BitmapEffectInput BitmapEffectInput { get; set; }
        CacheMode CacheMode { get; set; }
        string Uid { get; set; }
        /// <summary>
        /// Hidden keeps the element's layout space, while Collapsed gives it up. IsVisible turns
        /// false in both cases, and also when any ancestor is not visible.
        /// </summary>
        Visibility Visibility { get; set; }
        bool ClipToBounds { get; set; }
        Geometry Clip { get; set; }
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
        System.Collections.Generic.IEnumerable<TouchDevice> TouchesCaptured { get; }
        System.Collections.Generic.IEnumerable<TouchDevice> TouchesCapturedWithin { get; }
        System.Collections.Generic.IEnumerable<TouchDevice> TouchesOver { get; }
        System.Collections.Generic.IEnumerable<TouchDevice> TouchesDirectlyOver { get; }
        /// <summary>
        /// Only the thread that created the element may use its dependency properties. Work from
        /// other threads has to go through this Dispatcher.
        /// </summary>
        DependencyObjectType DependencyObjectType { get; }
        bool IsSealed { get; }
        Dispatcher Dispatcher { get; }
        event MouseButtonEventHandler PreviewMouseDoubleClick;
        event MouseButtonEventHandler MouseDoubleClick;
        bool ShouldSerializeStyle();
        /// <summary>
        /// Returns true only when a new visual tree was built from the template; a second call on
        /// an unchanged template returns false.
        /// </summary>
        bool ApplyTemplate();
        /// <summary>
        /// A storyboard begun on the element animates the element's properties. The HandoffBehavior
        /// decides whether it replaces running animations or composes with them, and isControllable
        /// allows pausing and stopping it later.
        /// </summary>
        void BeginStoryboard(Storyboard storyboard);
        void BeginStoryboard(Storyboard storyboard, HandoffBehavior handoffBehavior);
        void BeginStoryboard(Storyboard storyboard, HandoffBehavior handoffBehavior, bool isControllable);
        bool ShouldSerializeTriggers();
        bool ShouldSerializeResources();
        /// <summary>
        /// FindResource searches up the element tree and then the application resources, and throws
        /// when the key is not found. TryFindResource returns null instead.
        /// </summary>
        object FindResource(object resourceKey);
        object TryFindResource(object resourceKey);
        void SetResourceReference(DependencyProperty dp, object name);
        BindingExpression GetBindingExpression(DependencyProperty dp);
        /// <summary>
        /// A binding set here replaces any local value of the property. The string overload binds
        /// the path against the DataContext.
        /// </summary>
        BindingExpressionBase SetBinding(DependencyProperty dp, BindingBase binding);
        BindingExpression SetBinding(DependencyProperty dp, string path);
        void BringIntoView();
        void BringIntoView(Rect targetRectangle);
        /// <summary>
        /// Names are registered in the name scope that applies to this element, and FindName
        /// searches that same scope.
        /// </summary>
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
        object FindName(string name);
        event EventHandler<DataTransferEventArgs> TargetUpdated;
        event EventHandler<DataTransferEventArgs> SourceUpdated;
        event DependencyPropertyChangedEventHandler DataContextChanged;
        event RequestBringIntoViewEventHandler RequestBringIntoView;
        event SizeChangedEventHandler SizeChanged;
        event EventHandler Initialized;
        event RoutedEventHandler Loaded;
        event RoutedEventHandler Unloaded;
        event System.Windows.Controls.ToolTipEventHandler ToolTipOpening;
        event System.Windows.Controls.ToolTipEventHandler ToolTipClosing;
        event System.Windows.Controls.ContextMenuEventHandler ContextMenuOpening;
        event System.Windows.Controls.ContextMenuEventHandler ContextMenuClosing;
        bool ShouldSerializeInputBindings();
        bool ShouldSerializeCommandBindings();
        /// <summary>
        /// With handledEventsToo true, the handler still runs for routed events that an earlier
        /// handler marked as handled.
        /// </summary>
        void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo);
        void AddToEventRoute(System.Windows.EventRoute route, RoutedEventArgs e);
        /// <summary>
        /// Invalidating only schedules work: layout later runs Measure before Arrange, and
        /// UpdateLayout forces the pending passes to run now.
        /// </summary>
        void InvalidateMeasure();
        void InvalidateArrange();
        void InvalidateVisual();
        void Measure(Size availableSize);
        void Arrange(Rect finalRect);
        void UpdateLayout();
        /// <summary>
        /// Maps a point from this element's coordinates into relativeTo's. The two elements need a
        /// common ancestor in the visual tree.
        /// </summary>
        Point TranslatePoint(Point point, UIElement relativeTo);
        IInputElement InputHitTest(Point point);
        /// <summary>
        /// Touch capture sends that touch device's events to this element until it is released,
        /// even when the finger leaves the element's bounds.
        /// </summary>
        bool CaptureTouch(System.Windows.Input.TouchDevice touchDevice);
        bool ReleaseTouchCapture(TouchDevice touchDevice);
        void ReleaseAllTouchCaptures();
        /// <summary>
        /// Each Preview event tunnels from the root down before its paired event bubbles back up.
        /// Marking the preview as handled therefore stops the bubbling handlers that do not opt in
        /// to handled events.
        /// </summary>
        event MouseButtonEventHandler PreviewMouseDown;
        event MouseButtonEventHandler MouseDown;
        event MouseButtonEventHandler PreviewMouseUp;
        event MouseButtonEventHandler MouseUp;
        event QueryCursorEventHandler QueryCursor;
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
        event EventHandler<TouchEventArgs> PreviewTouchDown;
        event EventHandler<TouchEventArgs> TouchDown;
        event EventHandler<TouchEventArgs> PreviewTouchMove;
        event EventHandler<TouchEventArgs> TouchMove;
        event EventHandler<TouchEventArgs> PreviewTouchUp;
        event EventHandler<TouchEventArgs> TouchUp;
        event EventHandler<TouchEventArgs> GotTouchCapture;
        event EventHandler<TouchEventArgs> LostTouchCapture;
        event EventHandler<TouchEventArgs> TouchEnter;
        event EventHandler<TouchEventArgs> TouchLeave;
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
        /// <summary>
        /// Manipulation events are raised only while IsManipulationEnabled is true.
        /// </summary>
        event EventHandler<ManipulationStartingEventArgs> ManipulationStarting;
        event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        event EventHandler<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting;
        event EventHandler<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback;
        event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        /// <summary>
        /// These tests walk the visual tree, not the logical tree reported by Parent.
        /// </summary>
        bool IsAncestorOf(DependencyObject descendant);
        bool IsDescendantOf(DependencyObject ancestor);
        DependencyObject FindCommonVisualAncestor(DependencyObject otherVisual);
        GeneralTransform TransformToAncestor(Visual ancestor);
        GeneralTransform2DTo3D TransformToAncestor(Visual3D ancestor);
        GeneralTransform TransformToDescendant(Visual descendant);
        GeneralTransform TransformToVisual(Visual visual);
        /// <summary>
        /// Screen conversions need the element to be connected to a presentation source such as a
        /// shown window; otherwise WPF throws.
        /// </summary>
        Point PointToScreen(Point point);
        Point PointFromScreen(Point point);
        object GetValue(DependencyProperty dp);
        void SetValue(DependencyProperty dp, object value);
        /// <summary>
        /// SetCurrentValue changes the value without replacing a binding or style on the property,
        /// unlike SetValue, which overwrites it with a local value.
        /// </summary>
        void SetCurrentValue(DependencyProperty dp, object value);
        /// <summary>
        /// The key overloads are the only way to write or clear a read-only dependency property.
        /// </summary>
        void SetValue(DependencyPropertyKey key, object value);
        void ClearValue(DependencyProperty dp);
        void ClearValue(DependencyPropertyKey key);
        /// <summary>
        /// Re-runs the property's coercion callback so its value is re-clamped after something it
        /// depends on has changed.
        /// </summary>
        void CoerceValue(DependencyProperty dp);
        void InvalidateProperty(DependencyProperty dp);
        /// <summary>
        /// Returns DependencyProperty.UnsetValue when no local value is set, even if a style or
        /// inheritance supplies the effective value.
        /// </summary>
        object ReadLocalValue(DependencyProperty dp);
        LocalValueEnumerator GetLocalValueEnumerator();
        /// <summary>
        /// CheckAccess returns false when called from a thread other than the Dispatcher's, while
        /// VerifyAccess throws in that case.
        /// </summary>
        bool CheckAccess();
        void VerifyAccess();
    }
}
