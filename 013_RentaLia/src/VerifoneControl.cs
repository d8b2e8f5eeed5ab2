/*
 * Implements IVerifoneControl explicitly by forwarding each member to the member of the same name
 * that VerifoneControl inherits from UserControl and the WPF base classes above it. No state is
 * added: every property accessor, event add and remove pair, and method is a single delegation.
 * Because the implementations are explicit, they are reached only through an IVerifoneControl
 * reference, while code holding the class type calls the inherited members directly with the same
 * effect.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using ZalraVex.Interface;

namespace RentaLia
{
    public partial class VerifoneControl
    {
        /// <summary>
        /// Read-only, and reflects whether the inherited Content property currently holds a value.
        /// </summary>
        bool IVerifoneControl.HasContent
             => HasContent;

        /// <summary>
        /// Setting through the interface assigns a local value to the dependency property, which
        /// takes precedence over a value supplied by a style.
        /// </summary>
        DataTemplate IVerifoneControl.ContentTemplate
        {
            get
                => ContentTemplate;
            set
                => ContentTemplate = value;
        }

        /// <summary>
        /// The template and its selector are both exposed, and the inherited ContentPresenter logic
        /// decides which applies when both are set.
        /// </summary>
        System.Windows.Controls.DataTemplateSelector IVerifoneControl.ContentTemplateSelector
        {
            get
                => ContentTemplateSelector;
            set
                => ContentTemplateSelector = value;
        }

        string IVerifoneControl.ContentStringFormat
        {
            get
                => ContentStringFormat;
            set
                => ContentStringFormat = value;
        }

        /// <summary>
        /// The border, background and foreground brushes take effect only where the control's
        /// template uses them.
        /// </summary>
        Brush IVerifoneControl.BorderBrush
        {
            get
                => BorderBrush;
            set
                => BorderBrush = value;
        }

        Thickness IVerifoneControl.BorderThickness
        {
            get
                => BorderThickness;
            set
                => BorderThickness = value;
        }

        Brush IVerifoneControl.Background
        {
            get
                => Background;
            set
                => Background = value;
        }

        Brush IVerifoneControl.Foreground
        {
            get
                => Foreground;
            set
                => Foreground = value;
        }

        System.Windows.Media.FontFamily IVerifoneControl.FontFamily
        {
            get
                => FontFamily;
            set
                => FontFamily = value;
        }

        /// <summary>
        /// FontSize is in device-independent units. Font properties inherit down the element tree,
        /// so a value set here reaches child text unless a child sets its own.
        /// </summary>
        double IVerifoneControl.FontSize
        {
            get
                => FontSize;
            set
                => FontSize = value;
        }

        FontStretch IVerifoneControl.FontStretch
        {
            get
                => FontStretch;
            set
                => FontStretch = value;
        }

        FontStyle IVerifoneControl.FontStyle
        {
            get
                => FontStyle;
            set
                => FontStyle = value;
        }

        FontWeight IVerifoneControl.FontWeight
        {
            get
                => FontWeight;
            set
                => FontWeight = value;
        }

        /// <summary>
        /// These content alignments position the Content inside the control, while
        /// HorizontalAlignment and VerticalAlignment further down position the control inside its
        /// parent.
        /// </summary>
        HorizontalAlignment IVerifoneControl.HorizontalContentAlignment
        {
            get
                => HorizontalContentAlignment;
            set
                => HorizontalContentAlignment = value;
        }

        VerticalAlignment IVerifoneControl.VerticalContentAlignment
        {
            get
                => VerticalContentAlignment;
            set
                => VerticalContentAlignment = value;
        }

        /// <summary>
        /// TabIndex and IsTabStop together control whether and in what order keyboard Tab
        /// navigation stops on this control.
        /// </summary>
        int IVerifoneControl.TabIndex
        {
            get
                => TabIndex;
            set
                => TabIndex = value;
        }

        bool IVerifoneControl.IsTabStop
        {
            get
                => IsTabStop;
            set
                => IsTabStop = value;
        }

        Thickness IVerifoneControl.Padding
        {
            get
                => Padding;
            set
                => Padding = value;
        }

        /// <summary>
        /// Assigning a new ControlTemplate replaces the control's visual tree when the template is
        /// next applied.
        /// </summary>
        System.Windows.Controls.ControlTemplate IVerifoneControl.Template
        {
            get
                => Template;
            set
                => Template = value;
        }

        /// <summary>
        /// Style and OverridesDefaultStyle together decide which style supplies property values,
        /// and setting OverridesDefaultStyle to true drops the theme style.
        /// </summary>
        Style IVerifoneControl.Style
        {
            get
                => Style;
            set
                => Style = value;
        }

        bool IVerifoneControl.OverridesDefaultStyle
        {
            get
                => OverridesDefaultStyle;
            set
                => OverridesDefaultStyle = value;
        }

        bool IVerifoneControl.UseLayoutRounding
        {
            get
                => UseLayoutRounding;
            set
                => UseLayoutRounding = value;
        }


        /// <summary>
        /// Read-only and returns the live collection itself, so callers add or remove triggers in
        /// place.
        /// </summary>
        TriggerCollection IVerifoneControl.Triggers
            => Triggers;


        /// <summary>
        /// Read-only, and null unless this control was created by another element's template.
        /// </summary>
        DependencyObject IVerifoneControl.TemplatedParent
            => TemplatedParent;

        /// <summary>
        /// Assigning replaces the whole dictionary, so resources looked up through FindResource
        /// below change with it.
        /// </summary>
        ResourceDictionary IVerifoneControl.Resources
        {
            get
                => Resources;
            set
                => Resources = value;
        }

        /// <summary>
        /// DataContext inherits into child elements, so a value set here becomes the default
        /// binding source for the panel's controls.
        /// </summary>
        object IVerifoneControl.DataContext
        {
            get
                => DataContext;
            set
                => DataContext = value;
        }

        BindingGroup IVerifoneControl.BindingGroup
        {
            get
                => BindingGroup;
            set
                => BindingGroup = value;
        }

        XmlLanguage IVerifoneControl.Language
        {
            get
                => Language;
            set
                => Language = value;
        }

        object IVerifoneControl.Tag
        {
            get
                => Tag;
            set
                => Tag = value;
        }

        InputScope IVerifoneControl.InputScope
        {
            get
                => InputScope;
            set
                => InputScope = value;
        }

        /// <summary>
        /// Actual sizes are results of the last layout pass and read zero before the control has
        /// been measured and arranged.
        /// </summary>
        double IVerifoneControl.ActualWidth
             => ActualWidth;

        double IVerifoneControl.ActualHeight
             => ActualHeight;

        Transform IVerifoneControl.LayoutTransform
        {
            get
                => LayoutTransform;
            set
                => LayoutTransform = value;
        }

        /// <summary>
        /// The min and max limits bound the size that layout gives the control.
        /// </summary>
        double IVerifoneControl.MinWidth
        {
            get
                => MinWidth;
            set
                => MinWidth = value;
        }

        double IVerifoneControl.MaxWidth
        {
            get
                => MaxWidth;
            set
                => MaxWidth = value;
        }

        double IVerifoneControl.MinHeight
        {
            get
                => MinHeight;
            set
                => MinHeight = value;
        }

        double IVerifoneControl.MaxHeight
        {
            get
                => MaxHeight;
            set
                => MaxHeight = value;
        }

        /// <summary>
        /// FlowDirection inherits to children and mirrors the layout of the whole panel when set to
        /// right-to-left.
        /// </summary>
        FlowDirection IVerifoneControl.FlowDirection
        {
            get
                => FlowDirection;
            set
                => FlowDirection = value;
        }

        Thickness IVerifoneControl.Margin
        {
            get
                => Margin;
            set
                => Margin = value;
        }

        HorizontalAlignment IVerifoneControl.HorizontalAlignment
        {
            get
                => HorizontalAlignment;
            set
                => HorizontalAlignment = value;
        }

        VerticalAlignment IVerifoneControl.VerticalAlignment
        {
            get
                => VerticalAlignment;
            set
                => VerticalAlignment = value;
        }

        /// <summary>
        /// Style used to draw the keyboard focus indicator.
        /// </summary>
        Style IVerifoneControl.FocusVisualStyle
        {
            get
                => FocusVisualStyle;
            set
                => FocusVisualStyle = value;
        }

        Cursor IVerifoneControl.Cursor
        {
            get
                => Cursor;
            set
                => Cursor = value;
        }

        /// <summary>
        /// ForceCursor makes this control's Cursor win over cursors set by child elements.
        /// </summary>
        bool IVerifoneControl.ForceCursor
        {
            get
                => ForceCursor;
            set
                => ForceCursor = value;
        }



        /// <summary>
        /// IsInitialized becomes true after initialization ends, while IsLoaded becomes true only
        /// once the control is in a loaded element tree. The two can differ.
        /// </summary>
        bool IVerifoneControl.IsInitialized
             => IsInitialized;

        bool IVerifoneControl.IsLoaded
             => IsLoaded;



        /// <summary>
        /// ToolTip accepts any object, either a string or a ToolTip element.
        /// </summary>
        object IVerifoneControl.ToolTip
        {
            get
                => ToolTip;
            set
                => ToolTip = value;
        }

        System.Windows.Controls.ContextMenu IVerifoneControl.ContextMenu
        {
            get
                => ContextMenu;
            set
                => ContextMenu = value;
        }

        /// <summary>
        /// Logical parent, which is null until the control is placed into a container.
        /// </summary>
        DependencyObject IVerifoneControl.Parent
             => Parent;

        /// <summary>
        /// The input and command binding collections are returned live for in-place changes.
        /// </summary>
        InputBindingCollection IVerifoneControl.InputBindings
             => InputBindings;

        CommandBindingCollection IVerifoneControl.CommandBindings
             => CommandBindings;

        /// <summary>
        /// AllowDrop must be true for the drag and drop events further down to be raised on this
        /// control.
        /// </summary>
        bool IVerifoneControl.AllowDrop
        {
            get
                => AllowDrop;
            set
                => AllowDrop = value;
        }



        /// <summary>
        /// DesiredSize is filled in by Measure, and the two validity flags report whether measure
        /// and arrange need to run again.
        /// </summary>
        Size IVerifoneControl.DesiredSize
             => DesiredSize;

        bool IVerifoneControl.IsMeasureValid
             => IsMeasureValid;

        bool IVerifoneControl.IsArrangeValid
             => IsArrangeValid;

        /// <summary>
        /// RenderSize is normally set by layout during Arrange, so a value set here can be replaced
        /// on the next layout pass.
        /// </summary>
        Size IVerifoneControl.RenderSize
        {
            get
                => RenderSize;
            set
                => RenderSize = value;
        }

        /// <summary>
        /// RenderTransform is applied after layout, unlike LayoutTransform, so it moves the drawing
        /// without changing the space other elements get. RenderTransformOrigin is relative, with
        /// 0.5,0.5 meaning the centre.
        /// </summary>
        Transform IVerifoneControl.RenderTransform
        {
            get
                => RenderTransform;
            set
                => RenderTransform = value;
        }

        Point IVerifoneControl.RenderTransformOrigin
        {
            get
                => RenderTransformOrigin;
            set
                => RenderTransformOrigin = value;
        }

        /// <summary>
        /// These flags are read-only views of current input state.
        /// </summary>
        bool IVerifoneControl.IsMouseCaptureWithin
             => IsMouseCaptureWithin;

        bool IVerifoneControl.IsStylusCaptureWithin
             => IsStylusCaptureWithin;

        bool IVerifoneControl.IsInputMethodEnabled
             => IsInputMethodEnabled;

        /// <summary>
        /// Opacity ranges from 0.0, fully transparent, to 1.0, opaque, and applies to the control
        /// together with its children.
        /// </summary>
        double IVerifoneControl.Opacity
        {
            get
                => Opacity;
            set
                => Opacity = value;
        }

        Brush IVerifoneControl.OpacityMask
        {
            get
                => OpacityMask;
            set
                => OpacityMask = value;
        }

        /// <summary>
        /// The bitmap effect properties and Effect are forwarded separately, and each is applied by
        /// the base classes on its own terms.
        /// </summary>
        System.Windows.Media.Effects.BitmapEffect IVerifoneControl.BitmapEffect
        {
            get
                => BitmapEffect;
            set
                => BitmapEffect = value;
        }

        System.Windows.Media.Effects.Effect IVerifoneControl.Effect
        {
            get
                => Effect;
            set
                => Effect = value;
        }

        System.Windows.Media.Effects.BitmapEffectInput IVerifoneControl.BitmapEffectInput
        {
            get
                => BitmapEffectInput;
            set
                => BitmapEffectInput = value;
        }

        /// <summary>
        /// CacheMode can cache the rendered control as a bitmap.
        /// </summary>
        CacheMode IVerifoneControl.CacheMode
        {
            get
                => CacheMode;
            set
                => CacheMode = value;
        }

        /// <summary>
        /// Uid identifies the element and is separate from its Name.
        /// </summary>
        string IVerifoneControl.Uid
        {
            get
                => Uid;
            set
                => Uid = value;
        }

        /// <summary>
        /// Visibility.Collapsed removes the control from layout, while Hidden keeps its space.
        /// </summary>
        Visibility IVerifoneControl.Visibility
        {
            get
                => Visibility;
            set
                => Visibility = value;
        }

        /// <summary>
        /// ClipToBounds clips drawing to the layout slot, and Clip applies any geometry on top of
        /// that.
        /// </summary>
        bool IVerifoneControl.ClipToBounds
        {
            get
                => ClipToBounds;
            set
                => ClipToBounds = value;
        }

        Geometry IVerifoneControl.Clip
        {
            get
                => Clip;
            set
                => Clip = value;
        }

        bool IVerifoneControl.SnapsToDevicePixels
        {
            get
                => SnapsToDevicePixels;
            set
                => SnapsToDevicePixels = value;
        }



        /// <summary>
        /// IsFocused is read-only, and focus is changed through the base class's own focus methods,
        /// not through this interface.
        /// </summary>
        bool IVerifoneControl.IsFocused
             => IsFocused;

        /// <summary>
        /// The interface declares a plain method with the setter accessor's name rather than an
        /// IsEnabled property, so only writing is available through it. Disabling the control also
        /// disables its children and stops its input events.
        /// </summary>
        void IVerifoneControl.set_IsEnabled(bool value)
            => IsEnabled = value;

        bool IVerifoneControl.IsHitTestVisible
        {
            get
                => IsHitTestVisible;
            set
                => IsHitTestVisible = value;
        }

        /// <summary>
        /// IsVisible is read-only and true only when the control and all its ancestors are visible
        /// and it is in a displayed tree.
        /// </summary>
        bool IVerifoneControl.IsVisible
             => IsVisible;

        /// <summary>
        /// PersistId is a read-only value supplied by the base class.
        /// </summary>
        int IVerifoneControl.PersistId
             => PersistId;

        /// <summary>
        /// IsManipulationEnabled must be true for the manipulation events near the end of this
        /// class to be raised.
        /// </summary>
        bool IVerifoneControl.IsManipulationEnabled
        {
            get
                => IsManipulationEnabled;
            set
                => IsManipulationEnabled = value;
        }

        /// <summary>
        /// These read-only touch views report current touch contact and capture state for this
        /// control and its descendants.
        /// </summary>
        bool IVerifoneControl.AreAnyTouchesOver
             => AreAnyTouchesOver;

        bool IVerifoneControl.AreAnyTouchesDirectlyOver
             => AreAnyTouchesDirectlyOver;

        bool IVerifoneControl.AreAnyTouchesCapturedWithin
             => AreAnyTouchesCapturedWithin;

        bool IVerifoneControl.AreAnyTouchesCaptured
             => AreAnyTouchesCaptured;

        System.Collections.Generic.IEnumerable<TouchDevice> IVerifoneControl.TouchesCaptured
             => TouchesCaptured;

        System.Collections.Generic.IEnumerable<TouchDevice> IVerifoneControl.TouchesCapturedWithin
             => TouchesCapturedWithin;

        System.Collections.Generic.IEnumerable<TouchDevice> IVerifoneControl.TouchesOver
             => TouchesOver;

        System.Collections.Generic.IEnumerable<TouchDevice> IVerifoneControl.TouchesDirectlyOver
             => TouchesDirectlyOver;



        /// <summary>
        /// DependencyObjectType is the dependency-property system's cached descriptor of the
        /// runtime type. IsSealed reports whether the object can no longer be changed.
        /// </summary>
        DependencyObjectType IVerifoneControl.DependencyObjectType
             => DependencyObjectType;

        bool IVerifoneControl.IsSealed
             => IsSealed;



        /// <summary>
        /// The Dispatcher belongs to the thread that created the control. Other threads must
        /// marshal calls through it, since the forwarded members here check thread access.
        /// </summary>
        Dispatcher IVerifoneControl.Dispatcher
             => Dispatcher;

        /// <summary>
        /// Events forward their add and remove pairs to the inherited events, so a handler added
        /// through the interface can be removed through either the interface or the class.
        /// </summary>
        event MouseButtonEventHandler IVerifoneControl.PreviewMouseDoubleClick
        {
            add
            {
                PreviewMouseDoubleClick += value;
            }

            remove
            {
                PreviewMouseDoubleClick -= value;
            }
        }

        event MouseButtonEventHandler IVerifoneControl.MouseDoubleClick
        {
            add
            {
                MouseDoubleClick += value;
            }

            remove
            {
                MouseDoubleClick -= value;
            }
        }

        /// <summary>
        /// The ShouldSerialize methods report whether a property holds a value that XAML
        /// serialization would write out.
        /// </summary>
        bool IVerifoneControl.ShouldSerializeStyle()
            => ShouldSerializeStyle();

        /// <summary>
        /// Builds the visual tree from the current template. It returns true when the tree was
        /// built during this call.
        /// </summary>
        bool IVerifoneControl.ApplyTemplate()
            => ApplyTemplate();

        /// <summary>
        /// The three BeginStoryboard overloads start an animation on this control, and the longer
        /// ones choose how it hands off from running animations and whether it can be controlled
        /// afterwards.
        /// </summary>
        void IVerifoneControl.BeginStoryboard(Storyboard storyboard)
            => BeginStoryboard(storyboard);

        void IVerifoneControl.BeginStoryboard(Storyboard storyboard, HandoffBehavior handoffBehavior)
            => BeginStoryboard(storyboard, handoffBehavior);

        void IVerifoneControl.BeginStoryboard(Storyboard storyboard, HandoffBehavior handoffBehavior, bool isControllable)
            => BeginStoryboard(storyboard, handoffBehavior, isControllable);

        bool IVerifoneControl.ShouldSerializeTriggers()
            => ShouldSerializeTriggers();

        bool IVerifoneControl.ShouldSerializeResources()
            => ShouldSerializeResources();

        /// <summary>
        /// FindResource throws when the key is not found in this element, its ancestors or the
        /// application resources, while TryFindResource returns null instead.
        /// </summary>
        object IVerifoneControl.FindResource(object resourceKey)
            => FindResource(resourceKey);

        object IVerifoneControl.TryFindResource(object resourceKey)
            => TryFindResource(resourceKey);

        /// <summary>
        /// Unlike a one-time lookup, a resource reference keeps the property in step when the
        /// resource it names is later replaced.
        /// </summary>
        void IVerifoneControl.SetResourceReference(DependencyProperty dp, object name)
            => SetResourceReference(dp, name);

        /// <summary>
        /// Returns the binding expression on the given property, or null when the property has no
        /// binding.
        /// </summary>
        BindingExpression IVerifoneControl.GetBindingExpression(DependencyProperty dp)
            => GetBindingExpression(dp);

        /// <summary>
        /// Two overloads bind a property, either with a full binding object or with a path string
        /// that is resolved against the DataContext.
        /// </summary>
        BindingExpressionBase IVerifoneControl.SetBinding(DependencyProperty dp, BindingBase binding)
            => SetBinding(dp, binding);

        BindingExpression IVerifoneControl.SetBinding(DependencyProperty dp, string path)
            => SetBinding(dp, path);

        void IVerifoneControl.BringIntoView()
            => BringIntoView();

        void IVerifoneControl.BringIntoView(Rect targetRectangle)
            => BringIntoView(targetRectangle);

        /// <summary>
        /// RegisterName, UnregisterName and FindName work on the name scope that applies to this
        /// element, so a name must be registered there before FindName can return it.
        /// </summary>
        void IVerifoneControl.RegisterName(string name, object scopedElement)
            => RegisterName(name, scopedElement);

        void IVerifoneControl.UnregisterName(string name)
            => UnregisterName(name);

        object IVerifoneControl.FindName(string name)
            => FindName(name);

        /// <summary>
        /// TargetUpdated and SourceUpdated are raised only for bindings that ask to be notified of
        /// value transfers.
        /// </summary>
        event EventHandler<DataTransferEventArgs> IVerifoneControl.TargetUpdated
        {
            add
            {
                TargetUpdated += value;
            }

            remove
            {
                TargetUpdated -= value;
            }
        }

        event EventHandler<DataTransferEventArgs> IVerifoneControl.SourceUpdated
        {
            add
            {
                SourceUpdated += value;
            }

            remove
            {
                SourceUpdated -= value;
            }
        }

        /// <summary>
        /// Raised when the DataContext changes, including changes inherited from an ancestor.
        /// </summary>
        event DependencyPropertyChangedEventHandler IVerifoneControl.DataContextChanged
        {
            add
            {
                DataContextChanged += value;
            }

            remove
            {
                DataContextChanged -= value;
            }
        }

        event RequestBringIntoViewEventHandler IVerifoneControl.RequestBringIntoView
        {
            add
            {
                RequestBringIntoView += value;
            }

            remove
            {
                RequestBringIntoView -= value;
            }
        }

        event SizeChangedEventHandler IVerifoneControl.SizeChanged
        {
            add
            {
                SizeChanged += value;
            }

            remove
            {
                SizeChanged -= value;
            }
        }

        /// <summary>
        /// Initialized fires once. Loaded and Unloaded can fire again each time the control is
        /// added to or removed from a displayed tree.
        /// </summary>
        event EventHandler IVerifoneControl.Initialized
        {
            add
            {
                Initialized += value;
            }

            remove
            {
                Initialized -= value;
            }
        }

        event RoutedEventHandler IVerifoneControl.Loaded
        {
            add
            {
                Loaded += value;
            }

            remove
            {
                Loaded -= value;
            }
        }

        event RoutedEventHandler IVerifoneControl.Unloaded
        {
            add
            {
                Unloaded += value;
            }

            remove
            {
                Unloaded -= value;
            }
        }

        /// <summary>
        /// The tooltip and context menu events are raised before the popup opens or after it
        /// closes.
        /// </summary>
        event System.Windows.Controls.ToolTipEventHandler IVerifoneControl.ToolTipOpening
        {
            add
            {
                ToolTipOpening += value;
            }

            remove
            {
                ToolTipOpening -= value;
            }
        }

        event System.Windows.Controls.ToolTipEventHandler IVerifoneControl.ToolTipClosing
        {
            add
            {
                ToolTipClosing += value;
            }

            remove
            {
                ToolTipClosing -= value;
            }
        }

        event System.Windows.Controls.ContextMenuEventHandler IVerifoneControl.ContextMenuOpening
        {
            add
            {
                ContextMenuOpening += value;
            }

            remove
            {
                ContextMenuOpening -= value;
            }
        }

        event System.Windows.Controls.ContextMenuEventHandler IVerifoneControl.ContextMenuClosing
        {
            add
            {
                ContextMenuClosing += value;
            }

            remove
            {
                ContextMenuClosing -= value;
            }
        }

        bool IVerifoneControl.ShouldSerializeInputBindings()
            => ShouldSerializeInputBindings();

        bool IVerifoneControl.ShouldSerializeCommandBindings()
            => ShouldSerializeCommandBindings();

        /// <summary>
        /// When handledEventsToo is true, the handler also runs for routed events already marked
        /// handled by an earlier listener.
        /// </summary>
        void IVerifoneControl.AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
            => AddHandler(routedEvent, handler, handledEventsToo);

        /// <summary>
        /// Adds this element's handlers for the event to the given route.
        /// </summary>
        void IVerifoneControl.AddToEventRoute(System.Windows.EventRoute route, RoutedEventArgs e)
            => AddToEventRoute(route, e);

        /// <summary>
        /// The three Invalidate methods mark measure, arrange or rendering as needing work. The
        /// layout system processes them later, asynchronously.
        /// </summary>
        void IVerifoneControl.InvalidateMeasure()
            => InvalidateMeasure();

        void IVerifoneControl.InvalidateArrange()
            => InvalidateArrange();

        void IVerifoneControl.InvalidateVisual()
            => InvalidateVisual();

        /// <summary>
        /// Layout runs Measure before Arrange. Arrange uses the DesiredSize that Measure produced.
        /// </summary>
        void IVerifoneControl.Measure(Size availableSize)
            => Measure(availableSize);

        void IVerifoneControl.Arrange(Rect finalRect)
            => Arrange(finalRect);

        /// <summary>
        /// Forces any pending layout work to run synchronously now, which can be costly when called
        /// often.
        /// </summary>
        void IVerifoneControl.UpdateLayout()
            => UpdateLayout();

        /// <summary>
        /// Converts a point from this control's coordinates into those of relativeTo.
        /// </summary>
        Point IVerifoneControl.TranslatePoint(Point point, UIElement relativeTo)
            => TranslatePoint(point, relativeTo);

        /// <summary>
        /// Returns the topmost input element under the given point in this control's coordinates,
        /// or null.
        /// </summary>
        IInputElement IVerifoneControl.InputHitTest(Point point)
            => InputHitTest(point);

        /// <summary>
        /// Capturing a touch device routes its later events to this control until it is released.
        /// The bool results report whether the change took effect.
        /// </summary>
        bool IVerifoneControl.CaptureTouch(System.Windows.Input.TouchDevice touchDevice)
            => CaptureTouch(touchDevice);

        bool IVerifoneControl.ReleaseTouchCapture(TouchDevice touchDevice)
            => ReleaseTouchCapture(touchDevice);

        void IVerifoneControl.ReleaseAllTouchCaptures()
            => ReleaseAllTouchCaptures();

        /// <summary>
        /// Each Preview event tunnels down from the root before its bubbling partner rises up from
        /// the source, so a Preview handler that marks the event handled hides it from ordinary
        /// handlers.
        /// </summary>
        event MouseButtonEventHandler IVerifoneControl.PreviewMouseDown
        {
            add
            {
                PreviewMouseDown += value;
            }

            remove
            {
                PreviewMouseDown -= value;
            }
        }

        event MouseButtonEventHandler IVerifoneControl.MouseDown
        {
            add
            {
                MouseDown += value;
            }

            remove
            {
                MouseDown -= value;
            }
        }

        event MouseButtonEventHandler IVerifoneControl.PreviewMouseUp
        {
            add
            {
                PreviewMouseUp += value;
            }

            remove
            {
                PreviewMouseUp -= value;
            }
        }

        event MouseButtonEventHandler IVerifoneControl.MouseUp
        {
            add
            {
                MouseUp += value;
            }

            remove
            {
                MouseUp -= value;
            }
        }

        /// <summary>
        /// Raised when the cursor to show over the control is being decided, and a handler can
        /// supply one.
        /// </summary>
        event QueryCursorEventHandler IVerifoneControl.QueryCursor
        {
            add
            {
                QueryCursor += value;
            }

            remove
            {
                QueryCursor -= value;
            }
        }

        /// <summary>
        /// The drag source raises QueryContinueDrag and GiveFeedback during a drag, so they fire
        /// when this control started the drag.
        /// </summary>
        event QueryContinueDragEventHandler IVerifoneControl.PreviewQueryContinueDrag
        {
            add
            {
                PreviewQueryContinueDrag += value;
            }

            remove
            {
                PreviewQueryContinueDrag -= value;
            }
        }

        event QueryContinueDragEventHandler IVerifoneControl.QueryContinueDrag
        {
            add
            {
                QueryContinueDrag += value;
            }

            remove
            {
                QueryContinueDrag -= value;
            }
        }

        event GiveFeedbackEventHandler IVerifoneControl.PreviewGiveFeedback
        {
            add
            {
                PreviewGiveFeedback += value;
            }

            remove
            {
                PreviewGiveFeedback -= value;
            }
        }

        event GiveFeedbackEventHandler IVerifoneControl.GiveFeedback
        {
            add
            {
                GiveFeedback += value;
            }

            remove
            {
                GiveFeedback -= value;
            }
        }

        /// <summary>
        /// The drop target raises the DragEnter, DragOver, DragLeave and Drop events, and they
        /// reach this control only when AllowDrop is true.
        /// </summary>
        event DragEventHandler IVerifoneControl.PreviewDragEnter
        {
            add
            {
                PreviewDragEnter += value;
            }

            remove
            {
                PreviewDragEnter -= value;
            }
        }

        event DragEventHandler IVerifoneControl.DragEnter
        {
            add
            {
                DragEnter += value;
            }

            remove
            {
                DragEnter -= value;
            }
        }

        event DragEventHandler IVerifoneControl.PreviewDragOver
        {
            add
            {
                PreviewDragOver += value;
            }

            remove
            {
                PreviewDragOver -= value;
            }
        }

        event DragEventHandler IVerifoneControl.DragOver
        {
            add
            {
                DragOver += value;
            }

            remove
            {
                DragOver -= value;
            }
        }

        event DragEventHandler IVerifoneControl.PreviewDragLeave
        {
            add
            {
                PreviewDragLeave += value;
            }

            remove
            {
                PreviewDragLeave -= value;
            }
        }

        event DragEventHandler IVerifoneControl.DragLeave
        {
            add
            {
                DragLeave += value;
            }

            remove
            {
                DragLeave -= value;
            }
        }

        event DragEventHandler IVerifoneControl.PreviewDrop
        {
            add
            {
                PreviewDrop += value;
            }

            remove
            {
                PreviewDrop -= value;
            }
        }

        event DragEventHandler IVerifoneControl.Drop
        {
            add
            {
                Drop += value;
            }

            remove
            {
                Drop -= value;
            }
        }

        /// <summary>
        /// Touch events come in tunnelling Preview and bubbling pairs for down, move and up.
        /// </summary>
        event EventHandler<TouchEventArgs> IVerifoneControl.PreviewTouchDown
        {
            add
            {
                PreviewTouchDown += value;
            }

            remove
            {
                PreviewTouchDown -= value;
            }
        }

        event EventHandler<TouchEventArgs> IVerifoneControl.TouchDown
        {
            add
            {
                TouchDown += value;
            }

            remove
            {
                TouchDown -= value;
            }
        }

        event EventHandler<TouchEventArgs> IVerifoneControl.PreviewTouchMove
        {
            add
            {
                PreviewTouchMove += value;
            }

            remove
            {
                PreviewTouchMove -= value;
            }
        }

        event EventHandler<TouchEventArgs> IVerifoneControl.TouchMove
        {
            add
            {
                TouchMove += value;
            }

            remove
            {
                TouchMove -= value;
            }
        }

        event EventHandler<TouchEventArgs> IVerifoneControl.PreviewTouchUp
        {
            add
            {
                PreviewTouchUp += value;
            }

            remove
            {
                PreviewTouchUp -= value;
            }
        }

        event EventHandler<TouchEventArgs> IVerifoneControl.TouchUp
        {
            add
            {
                TouchUp += value;
            }

            remove
            {
                TouchUp -= value;
            }
        }

        /// <summary>
        /// Raised when this control gains or loses capture of a touch device.
        /// </summary>
        event EventHandler<TouchEventArgs> IVerifoneControl.GotTouchCapture
        {
            add
            {
                GotTouchCapture += value;
            }

            remove
            {
                GotTouchCapture -= value;
            }
        }

        event EventHandler<TouchEventArgs> IVerifoneControl.LostTouchCapture
        {
            add
            {
                LostTouchCapture += value;
            }

            remove
            {
                LostTouchCapture -= value;
            }
        }

        /// <summary>
        /// TouchEnter and TouchLeave do not route and fire only on the element the touch crosses.
        /// </summary>
        event EventHandler<TouchEventArgs> IVerifoneControl.TouchEnter
        {
            add
            {
                TouchEnter += value;
            }

            remove
            {
                TouchEnter -= value;
            }
        }

        event EventHandler<TouchEventArgs> IVerifoneControl.TouchLeave
        {
            add
            {
                TouchLeave += value;
            }

            remove
            {
                TouchLeave -= value;
            }
        }

        /// <summary>
        /// These changed events report transitions of the read-only mouse, stylus and keyboard
        /// state flags.
        /// </summary>
        event DependencyPropertyChangedEventHandler IVerifoneControl.IsMouseDirectlyOverChanged
        {
            add
            {
                IsMouseDirectlyOverChanged += value;
            }

            remove
            {
                IsMouseDirectlyOverChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IVerifoneControl.IsKeyboardFocusWithinChanged
        {
            add
            {
                IsKeyboardFocusWithinChanged += value;
            }

            remove
            {
                IsKeyboardFocusWithinChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IVerifoneControl.IsMouseCapturedChanged
        {
            add
            {
                IsMouseCapturedChanged += value;
            }

            remove
            {
                IsMouseCapturedChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IVerifoneControl.IsMouseCaptureWithinChanged
        {
            add
            {
                IsMouseCaptureWithinChanged += value;
            }

            remove
            {
                IsMouseCaptureWithinChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IVerifoneControl.IsStylusDirectlyOverChanged
        {
            add
            {
                IsStylusDirectlyOverChanged += value;
            }

            remove
            {
                IsStylusDirectlyOverChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IVerifoneControl.IsStylusCapturedChanged
        {
            add
            {
                IsStylusCapturedChanged += value;
            }

            remove
            {
                IsStylusCapturedChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IVerifoneControl.IsStylusCaptureWithinChanged
        {
            add
            {
                IsStylusCaptureWithinChanged += value;
            }

            remove
            {
                IsStylusCaptureWithinChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IVerifoneControl.IsKeyboardFocusedChanged
        {
            add
            {
                IsKeyboardFocusedChanged += value;
            }

            remove
            {
                IsKeyboardFocusedChanged -= value;
            }
        }

        /// <summary>
        /// LayoutUpdated is not routed and fires after any layout pass on the dispatcher, not only
        /// passes that change this control.
        /// </summary>
        event EventHandler IVerifoneControl.LayoutUpdated
        {
            add
            {
                LayoutUpdated += value;
            }

            remove
            {
                LayoutUpdated -= value;
            }
        }

        /// <summary>
        /// GotFocus and LostFocus are routed and bubble, so they also fire when a child control
        /// such as the port combo box gains or loses logical focus.
        /// </summary>
        event RoutedEventHandler IVerifoneControl.GotFocus
        {
            add
            {
                GotFocus += value;
            }

            remove
            {
                GotFocus -= value;
            }
        }

        event RoutedEventHandler IVerifoneControl.LostFocus
        {
            add
            {
                LostFocus += value;
            }

            remove
            {
                LostFocus -= value;
            }
        }

        /// <summary>
        /// IsEnabledChanged fires when the effective enabled state changes, including changes
        /// inherited from a parent, as well as after set_IsEnabled.
        /// </summary>
        event DependencyPropertyChangedEventHandler IVerifoneControl.IsEnabledChanged
        {
            add
            {
                IsEnabledChanged += value;
            }

            remove
            {
                IsEnabledChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IVerifoneControl.IsHitTestVisibleChanged
        {
            add
            {
                IsHitTestVisibleChanged += value;
            }

            remove
            {
                IsHitTestVisibleChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IVerifoneControl.IsVisibleChanged
        {
            add
            {
                IsVisibleChanged += value;
            }

            remove
            {
                IsVisibleChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IVerifoneControl.FocusableChanged
        {
            add
            {
                FocusableChanged += value;
            }

            remove
            {
                FocusableChanged -= value;
            }
        }

        /// <summary>
        /// Manipulation events follow a starting, started, delta, optional inertia and completed
        /// sequence, and are raised only when IsManipulationEnabled is true.
        /// </summary>
        event EventHandler<ManipulationStartingEventArgs> IVerifoneControl.ManipulationStarting
        {
            add
            {
                ManipulationStarting += value;
            }

            remove
            {
                ManipulationStarting -= value;
            }
        }

        event EventHandler<ManipulationStartedEventArgs> IVerifoneControl.ManipulationStarted
        {
            add
            {
                ManipulationStarted += value;
            }

            remove
            {
                ManipulationStarted -= value;
            }
        }

        event EventHandler<ManipulationDeltaEventArgs> IVerifoneControl.ManipulationDelta
        {
            add
            {
                ManipulationDelta += value;
            }

            remove
            {
                ManipulationDelta -= value;
            }
        }

        event EventHandler<ManipulationInertiaStartingEventArgs> IVerifoneControl.ManipulationInertiaStarting
        {
            add
            {
                ManipulationInertiaStarting += value;
            }

            remove
            {
                ManipulationInertiaStarting -= value;
            }
        }

        event EventHandler<ManipulationBoundaryFeedbackEventArgs> IVerifoneControl.ManipulationBoundaryFeedback
        {
            add
            {
                ManipulationBoundaryFeedback += value;
            }

            remove
            {
                ManipulationBoundaryFeedback -= value;
            }
        }

        event EventHandler<ManipulationCompletedEventArgs> IVerifoneControl.ManipulationCompleted
        {
            add
            {
                ManipulationCompleted += value;
            }

            remove
            {
                ManipulationCompleted -= value;
            }
        }

        /// <summary>
        /// These visual tree queries use this control as one end of the relation.
        /// </summary>
        bool IVerifoneControl.IsAncestorOf(DependencyObject descendant)
            => IsAncestorOf(descendant);

        bool IVerifoneControl.IsDescendantOf(DependencyObject ancestor)
            => IsDescendantOf(ancestor);

        DependencyObject IVerifoneControl.FindCommonVisualAncestor(DependencyObject otherVisual)
            => FindCommonVisualAncestor(otherVisual);

        /// <summary>
        /// Two TransformToAncestor overloads serve 2D and 3D ancestors, and the 3D one returns a
        /// 2D-to-3D transform.
        /// </summary>
        GeneralTransform IVerifoneControl.TransformToAncestor(Visual ancestor)
            => TransformToAncestor(ancestor);

        GeneralTransform2DTo3D IVerifoneControl.TransformToAncestor(Visual3D ancestor)
            => TransformToAncestor(ancestor);

        GeneralTransform IVerifoneControl.TransformToDescendant(Visual descendant)
            => TransformToDescendant(descendant);

        GeneralTransform IVerifoneControl.TransformToVisual(Visual visual)
            => TransformToVisual(visual);

        /// <summary>
        /// Screen conversions throw when the control is not connected to a presentation source, for
        /// example before it is shown in a window.
        /// </summary>
        Point IVerifoneControl.PointToScreen(Point point)
            => PointToScreen(point);

        Point IVerifoneControl.PointFromScreen(Point point)
            => PointFromScreen(point);

        /// <summary>
        /// Reads the effective value after styles, inheritance, animation and coercion have all
        /// applied.
        /// </summary>
        object IVerifoneControl.GetValue(DependencyProperty dp)
            => GetValue(dp);

        void IVerifoneControl.SetValue(DependencyProperty dp, object value)
            => SetValue(dp, value);

        /// <summary>
        /// SetCurrentValue changes the value while keeping existing bindings and styles in place,
        /// whereas SetValue replaces them with a local value.
        /// </summary>
        void IVerifoneControl.SetCurrentValue(DependencyProperty dp, object value)
            => SetCurrentValue(dp, value);

        /// <summary>
        /// The key-based SetValue and ClearValue overloads write read-only dependency properties,
        /// which need the owner's DependencyPropertyKey.
        /// </summary>
        void IVerifoneControl.SetValue(DependencyPropertyKey key, object value)
            => SetValue(key, value);

        void IVerifoneControl.ClearValue(DependencyProperty dp)
            => ClearValue(dp);

        void IVerifoneControl.ClearValue(DependencyPropertyKey key)
            => ClearValue(key);

        /// <summary>
        /// CoerceValue reruns the property's coercion callback, and InvalidateProperty makes the
        /// property system recalculate the effective value.
        /// </summary>
        void IVerifoneControl.CoerceValue(DependencyProperty dp)
            => CoerceValue(dp);

        void IVerifoneControl.InvalidateProperty(DependencyProperty dp)
            => InvalidateProperty(dp);

        /// <summary>
        /// Returns only the local value, which is DependencyProperty.UnsetValue when none is set,
        /// and the enumerator lists every locally set property.
        /// </summary>
        object IVerifoneControl.ReadLocalValue(DependencyProperty dp)
            => ReadLocalValue(dp);

        LocalValueEnumerator IVerifoneControl.GetLocalValueEnumerator()
            => GetLocalValueEnumerator();

        /// <summary>
        /// CheckAccess returns whether the current thread owns the Dispatcher, while VerifyAccess
        /// throws when it does not.
        /// </summary>
        bool IVerifoneControl.CheckAccess()
            => CheckAccess();

        void IVerifoneControl.VerifyAccess()
            => VerifyAccess();
    }
}
