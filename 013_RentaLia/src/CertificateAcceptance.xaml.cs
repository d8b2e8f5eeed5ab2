/*
 * Shows a certificate prompt as a WPF window and returns the user's answer. A caller fills the
 * window through SetComponents with a host, a port, a date, a header text and an issuer string,
 * whose named fields are read through CCProperties into labels. The caller then shows the window,
 * usually modally through ShowDialog, and reads the answer from the returned value: Yes gives
 * true, No gives false, and the lone Ok button shown for the notTrusted case also gives false.
 * Most members are explicit implementations of ICertificateAcceptance that pass each property,
 * event and method straight to the member of the same name inherited from Window and its WPF base
 * classes. Code that holds only the interface can therefore position, style, lay out and listen to
 * the real window. Dispose shuts down the dispatcher the window belongs to rather than closing the
 * window.
 */
namespace RentaLia
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ZalraVex.Interface;

    public partial class CertificateAcceptance : Window, ICertificateAcceptance, IDisposable
    {
        /// <summary>
        /// Holds the CCProperties built from the issuer string by the latest SetComponents call. It
        /// stays null until SetComponents runs and is replaced on every call. It is read only
        /// inside SetComponents, right after it is assigned, so the labels always show the fields
        /// of the most recent issuer.
        /// </summary>
        CCProperties _props;

        /// <summary>
        /// InitializeComponent loads the window's XAML and creates the named controls such as
        /// btnYes, lblServer and tbHeader. Before it runs those fields are null, and SetComponents
        /// would throw a NullReferenceException. As with any WPF window, the constructor must run
        /// on an STA thread, and that thread's dispatcher then owns the window.
        /// </summary>
        public CertificateAcceptance()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills every visible field of the prompt and picks the button set, so call it before
        /// showing the window to avoid a flash of empty labels. It touches WPF controls, so it must
        /// run on the thread that created the window. Calling it again simply overwrites all the
        /// fields. The isCritical parameter is accepted but not read here.
        /// </summary>
        public void SetComponents(bool isCritical, string issuer, string header, bool notTrusted, string host, int port, DateTime date)
        {
            // The notTrusted flag switches between two layouts. For true, Yes, No and lblTrusted
            // become Hidden and only Ok is Visible, so the user can only dismiss. For false, the
            // reverse holds and the user can choose. Hidden rather than Collapsed means each
            // hidden control still reserves its layout space, so the other controls keep their
            // positions.
            btnYes.Visibility = notTrusted ? Visibility.Hidden : Visibility.Visible;
            btnNo.Visibility = notTrusted ? Visibility.Hidden : Visibility.Visible;
            btnOk.Visibility = notTrusted ? Visibility.Visible : Visibility.Hidden;
            lblTrusted.Visibility = notTrusted ? Visibility.Hidden : Visibility.Visible;
            
            // The host is shown exactly as passed; a null host leaves the label empty because a
            // ContentControl renders null Content as nothing.
            lblServer.Content = host;
            // The port is formatted with the current culture's integer formatting, so for example
            // 443 is shown as "443", with no range check on the value.
            lblPort.Content = port.ToString();
            // ToShortDateString uses the current thread culture, so the same date can read
            // differently on machines with different regional settings; the time part is dropped.
            lblExpDate.Content = date.ToShortDateString();
            // The header goes into a TextBlock's Text rather than a label's Content, so it is
            // rendered as plain text.
            tbHeader.Text = header;
            // The issuer is handed to CCProperties together with ", " as the separator between its
            // parts. Each label below then asks that object for one key.
            _props = new CCProperties(issuer, ", ");
            // The keys CN, OU, O, L, S and C are the usual distinguished-name attribute
            // abbreviations. Whatever CCProperties returns for a key that is not in the issuer is
            // what the matching label shows.
            lblCommonName.Content = _props["CN"];
            lblOrganizationalUnit.Content = _props["OU"];
            lblOrganization.Content = _props["O"];
            lblCity.Content = _props["L"];
            lblState.Content = _props["S"];
            lblCountry.Content = _props["C"];
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it and makes ShowDialog
        /// return the value set here, so Yes yields true. If the window was opened with Show
        /// instead, WPF throws an InvalidOperationException on this assignment.
        /// </summary>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// No yields false from ShowDialog and closes the window the same way; the caller cannot
        /// tell this apart from Ok by the result alone.
        /// </summary>
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Ok is the only button visible when notTrusted is true, and it also yields false. The
        /// untrusted case therefore always ends in a refusal unless the window is closed some other
        /// way, which leaves DialogResult null.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #region ICertificateAcceptance Members

        /// <summary>
        /// Inside an explicit interface implementation the unqualified Show call binds to
        /// Window.Show, not back to this method, because explicit members are reachable only
        /// through an interface reference. Show returns at once without waiting for an answer, so
        /// the button handlers' DialogResult assignments will throw in this mode.
        /// </summary>
        void ICertificateAcceptance.Show()
        {
            Show();
        }

        /// <summary>
        /// Hide makes the window invisible but keeps it alive, so it can be shown again later,
        /// unlike after Close.
        /// </summary>
        void ICertificateAcceptance.Hide()
        {
            Hide();
        }

        /// <summary>
        /// After Close the window cannot be shown again: a later Show or ShowDialog throws an
        /// InvalidOperationException, so a new instance is needed for a second prompt.
        /// </summary>
        void ICertificateAcceptance.Close()
        {
            Close();
        }

        /// <summary>
        /// WPF's DragMove must be called while the left mouse button is held down, typically from a
        /// MouseLeftButtonDown handler. Otherwise it throws an InvalidOperationException.
        /// </summary>
        void ICertificateAcceptance.DragMove()
        {
            DragMove();
        }

        /// <summary>
        /// This is the path the Yes, No and Ok handlers rely on: it blocks until the window closes
        /// and returns DialogResult, or null if the window was closed without a button. It throws
        /// if the window is already visible.
        /// </summary>
        bool? ICertificateAcceptance.ShowDialog()
        {
            return ShowDialog();
        }

        /// <summary>
        /// Activate returns true when the window was brought to the foreground and activated, and
        /// false when the system refused.
        /// </summary>
        bool ICertificateAcceptance.Activate()
        {
            return Activate();
        }

        /// <summary>
        /// TaskbarItemInfo controls the window's taskbar button, such as progress state and
        /// overlay, and has effect only while the window has a taskbar button.
        /// </summary>
        System.Windows.Shell.TaskbarItemInfo ICertificateAcceptance.TaskbarItemInfo
        {
            get
            {
                return TaskbarItemInfo;
            }
            set
            {
                TaskbarItemInfo = value;
            }
        }

        /// <summary>
        /// WPF only allows this to change before the window is first shown. Setting it to true also
        /// requires WindowStyle None, otherwise showing the window throws an
        /// InvalidOperationException.
        /// </summary>
        bool ICertificateAcceptance.AllowsTransparency
        {
            get
            {
                return AllowsTransparency;
            }
            set
            {
                AllowsTransparency = value;
            }
        }

        /// <summary>
        /// The icon appears in the title bar and on the taskbar button; null falls back to the
        /// application icon.
        /// </summary>
        System.Windows.Media.ImageSource ICertificateAcceptance.Icon
        {
            get
            {
                return Icon;
            }
            set
            {
                Icon = value;
            }
        }

        /// <summary>
        /// With any value other than Manual, the window measures its content and sizes itself to
        /// fit. For example, WidthAndHeight lets the longest issuer text widen the window.
        /// </summary>
        System.Windows.SizeToContent ICertificateAcceptance.SizeToContent
        {
            get
            {
                return SizeToContent;
            }
            set
            {
                SizeToContent = value;
            }
        }

        /// <summary>
        /// Top and Left are in device-independent units and default to NaN, which means no explicit
        /// position. They are honored only when WindowStartupLocation is Manual.
        /// </summary>
        double ICertificateAcceptance.Top
        {
            get
            {
                return Top;
            }
            set
            {
                Top = value;
            }
        }

        double ICertificateAcceptance.Left
        {
            get
            {
                return Left;
            }
            set
            {
                Left = value;
            }
        }

        /// <summary>
        /// Read-only: the size and position the window returns to from minimized or maximized. It
        /// is Rect.Empty before the window has been shown and after it has closed.
        /// </summary>
        System.Windows.Rect ICertificateAcceptance.RestoreBounds
        {
            get
            {
                return RestoreBounds;
            }
        }

        /// <summary>
        /// Read when the window is first shown, so changing it afterwards has no effect.
        /// CenterOwner positions relative to the Owner set below.
        /// </summary>
        WindowStartupLocation ICertificateAcceptance.WindowStartupLocation
        {
            get
            {
                return WindowStartupLocation;
            }
            set
            {
                WindowStartupLocation = value;
            }
        }

        /// <summary>
        /// False keeps the prompt off the taskbar, which suits a modal dialog that has an owner
        /// window.
        /// </summary>
        bool ICertificateAcceptance.ShowInTaskbar
        {
            get
            {
                return ShowInTaskbar;
            }
            set
            {
                ShowInTaskbar = value;
            }
        }

        /// <summary>
        /// Read-only; true while this window is the foreground window that receives keyboard input.
        /// </summary>
        bool ICertificateAcceptance.IsActive
        {
            get { return IsActive; }
        }

        /// <summary>
        /// An owned window stays above its owner, is minimized with it and closes when the owner
        /// closes. WPF throws if the owner has never been shown or if a window is made its own
        /// owner.
        /// </summary>
        Window ICertificateAcceptance.Owner
        {
            get
            {
                return Owner;
            }
            set
            {
                Owner = value;
            }
        }

        /// <summary>
        /// Read-only list of windows whose Owner is this window; it is normally empty for this
        /// prompt.
        /// </summary>
        WindowCollection ICertificateAcceptance.OwnedWindows
        {
            get { return OwnedWindows; }
        }

        /// <summary>
        /// Reads null until a button or caller sets it. Writing it closes a modal window and fixes
        /// the ShowDialog result. Writing it on a window shown modelessly throws, as the button
        /// handlers above do.
        /// </summary>
        bool? ICertificateAcceptance.DialogResult
        {
            get
            {
                return DialogResult;
            }
            set
            {
                DialogResult = value;
            }
        }

        /// <summary>
        /// WindowStyle None removes the title bar and border, and it is the only style allowed
        /// together with AllowsTransparency true.
        /// </summary>
        WindowStyle ICertificateAcceptance.WindowStyle
        {
            get
            {
                return WindowStyle;
            }
            set
            {
                WindowStyle = value;
            }
        }

        /// <summary>
        /// Normal, Minimized or Maximized; it can be set before showing to open the prompt
        /// maximized, for example.
        /// </summary>
        WindowState ICertificateAcceptance.WindowState
        {
            get
            {
                return WindowState;
            }
            set
            {
                WindowState = value;
            }
        }

        /// <summary>
        /// NoResize also hides the minimize and maximize buttons, while CanResizeWithGrip adds a
        /// resize grip in the corner.
        /// </summary>
        ResizeMode ICertificateAcceptance.ResizeMode
        {
            get
            {
                return ResizeMode;
            }
            set
            {
                ResizeMode = value;
            }
        }

        /// <summary>
        /// A topmost window stays above all non-topmost windows, including those of other
        /// applications.
        /// </summary>
        bool ICertificateAcceptance.Topmost
        {
            get
            {
                return Topmost;
            }
            set
            {
                Topmost = value;
            }
        }

        /// <summary>
        /// When false, the window is not activated when first shown and so does not take keyboard
        /// focus. It has to be set before the window is shown.
        /// </summary>
        bool ICertificateAcceptance.ShowActivated
        {
            get
            {
                return ShowActivated;
            }
            set
            {
                ShowActivated = value;
            }
        }

        /// <summary>
        /// From here on most members use base. to reach the inherited implementation directly.
        /// HasContent is true whenever Content is not null.
        /// </summary>
        bool ICertificateAcceptance.HasContent
        {
            get { return base.HasContent; }
        }

        /// <summary>
        /// A ContentTemplate, when set, decides how Content is rendered, and
        /// ContentTemplateSelector is then ignored.
        /// </summary>
        DataTemplate ICertificateAcceptance.ContentTemplate
        {
            get
            {
                return base.ContentTemplate;
            }
            set
            {
                base.ContentTemplate = value;
            }
        }

        /// <summary>
        /// Consulted only when ContentTemplate is null; it picks a template per content object.
        /// </summary>
        DataTemplateSelector ICertificateAcceptance.ContentTemplateSelector
        {
            get
            {
                return base.ContentTemplateSelector;
            }
            set
            {
                base.ContentTemplateSelector = value;
            }
        }

        /// <summary>
        /// Applied only when Content is shown as a string, as a composite format such as "{0:F2}".
        /// </summary>
        string ICertificateAcceptance.ContentStringFormat
        {
            get
            {
                return base.ContentStringFormat;
            }
            set
            {
                base.ContentStringFormat = value;
            }
        }

        /// <summary>
        /// Border brush and thickness together draw the window's client-area border; a zero
        /// thickness hides the brush.
        /// </summary>
        System.Windows.Media.Brush ICertificateAcceptance.BorderBrush
        {
            get
            {
                return base.BorderBrush;
            }
            set
            {
                base.BorderBrush = value;
            }
        }

        Thickness ICertificateAcceptance.BorderThickness
        {
            get
            {
                return base.BorderThickness;
            }
            set
            {
                base.BorderThickness = value;
            }
        }

        /// <summary>
        /// Background paints the client area, and Foreground is inherited by descendant text unless
        /// they set their own.
        /// </summary>
        System.Windows.Media.Brush ICertificateAcceptance.Background
        {
            get
            {
                return base.Background;
            }
            set
            {
                base.Background = value;
            }
        }

        System.Windows.Media.Brush ICertificateAcceptance.Foreground
        {
            get
            {
                return base.Foreground;
            }
            set
            {
                base.Foreground = value;
            }
        }

        /// <summary>
        /// Font properties set here are inherited by the labels and text block inside the window
        /// unless those set their own values.
        /// </summary>
        System.Windows.Media.FontFamily ICertificateAcceptance.FontFamily
        {
            get
            {
                return base.FontFamily;
            }
            set
            {
                base.FontFamily = value;
            }
        }

        double ICertificateAcceptance.FontSize
        {
            get
            {
                return base.FontSize;
            }
            set
            {
                base.FontSize = value;
            }
        }

        System.Windows.FontStretch ICertificateAcceptance.FontStretch
        {
            get
            {
                return base.FontStretch;
            }
            set
            {
                base.FontStretch = value;
            }
        }

        System.Windows.FontStyle ICertificateAcceptance.FontStyle
        {
            get
            {
                return base.FontStyle;
            }
            set
            {
                base.FontStyle = value;
            }
        }

        System.Windows.FontWeight ICertificateAcceptance.FontWeight
        {
            get
            {
                return base.FontWeight;
            }
            set
            {
                base.FontWeight = value;
            }
        }

        /// <summary>
        /// The content alignment pair positions Content inside the window's client area rather than
        /// positioning the window itself.
        /// </summary>
        HorizontalAlignment ICertificateAcceptance.HorizontalContentAlignment
        {
            get
            {
                return base.HorizontalContentAlignment;
            }
            set
            {
                base.HorizontalContentAlignment = value;
            }
        }

        VerticalAlignment ICertificateAcceptance.VerticalContentAlignment
        {
            get
            {
                return base.VerticalContentAlignment;
            }
            set
            {
                base.VerticalContentAlignment = value;
            }
        }

        /// <summary>
        /// TabIndex orders keyboard navigation, and IsTabStop decides whether Tab stops on this
        /// element at all.
        /// </summary>
        int ICertificateAcceptance.TabIndex
        {
            get
            {
                return base.TabIndex;
            }
            set
            {
                base.TabIndex = value;
            }
        }

        bool ICertificateAcceptance.IsTabStop
        {
            get
            {
                return base.IsTabStop;
            }
            set
            {
                base.IsTabStop = value;
            }
        }

        /// <summary>
        /// Padding adds space between the border and the content.
        /// </summary>
        Thickness ICertificateAcceptance.Padding
        {
            get
            {
                return base.Padding;
            }
            set
            {
                base.Padding = value;
            }
        }

        /// <summary>
        /// Replacing the Template changes the whole visual tree of the window, so the named parts
        /// in the default template may no longer exist.
        /// </summary>
        ControlTemplate ICertificateAcceptance.Template
        {
            get
            {
                return base.Template;
            }
            set
            {
                base.Template = value;
            }
        }

        /// <summary>
        /// Style setters apply unless a local value on the same property overrides them.
        /// </summary>
        Style ICertificateAcceptance.Style
        {
            get
            {
                return base.Style;
            }
            set
            {
                base.Style = value;
            }
        }

        /// <summary>
        /// When true, the theme's default style for Window is skipped and only the explicit Style
        /// applies.
        /// </summary>
        bool ICertificateAcceptance.OverridesDefaultStyle
        {
            get
            {
                return base.OverridesDefaultStyle;
            }
            set
            {
                base.OverridesDefaultStyle = value;
            }
        }

        /// <summary>
        /// Rounds layout positions and sizes to whole device pixels, which avoids blurry edges at
        /// the cost of small size changes.
        /// </summary>
        bool ICertificateAcceptance.UseLayoutRounding
        {
            get
            {
                return base.UseLayoutRounding;
            }
            set
            {
                base.UseLayoutRounding = value;
            }
        }

        /// <summary>
        /// Read-only collections: Triggers are the window-level triggers, and TemplatedParent is
        /// null for a window that was not created by a template.
        /// </summary>
        TriggerCollection ICertificateAcceptance.Triggers
        {
            get { return base.Triggers; }
        }

        DependencyObject ICertificateAcceptance.TemplatedParent
        {
            get { return base.TemplatedParent; }
        }

        /// <summary>
        /// FindResource and TryFindResource search this dictionary before the application's
        /// resources, so entries here override application-wide ones with the same key.
        /// </summary>
        ResourceDictionary ICertificateAcceptance.Resources
        {
            get
            {
                return base.Resources;
            }
            set
            {
                base.Resources = value;
            }
        }

        /// <summary>
        /// DataContext is inherited by every descendant that does not set its own, and it is the
        /// source for SetBinding with a path.
        /// </summary>
        object ICertificateAcceptance.DataContext
        {
            get
            {
                return base.DataContext;
            }
            set
            {
                base.DataContext = value;
            }
        }

        /// <summary>
        /// A BindingGroup lets the bindings of several descendants be validated and committed
        /// together.
        /// </summary>
        System.Windows.Data.BindingGroup ICertificateAcceptance.BindingGroup
        {
            get
            {
                return base.BindingGroup;
            }
            set
            {
                base.BindingGroup = value;
            }
        }

        /// <summary>
        /// Language sets the culture used by bindings and text formatting inside the window. It
        /// does not change the ToShortDateString call in SetComponents, which uses the thread
        /// culture.
        /// </summary>
        System.Windows.Markup.XmlLanguage ICertificateAcceptance.Language
        {
            get
            {
                return base.Language;
            }
            set
            {
                base.Language = value;
            }
        }

        /// <summary>
        /// Tag is free storage that WPF never reads, so callers can attach any object to the
        /// prompt.
        /// </summary>
        object ICertificateAcceptance.Tag
        {
            get
            {
                return base.Tag;
            }
            set
            {
                base.Tag = value;
            }
        }

        /// <summary>
        /// InputScope hints to text input services which kind of text is expected.
        /// </summary>
        System.Windows.Input.InputScope ICertificateAcceptance.InputScope
        {
            get
            {
                return base.InputScope;
            }
            set
            {
                base.InputScope = value;
            }
        }

        /// <summary>
        /// ActualWidth and ActualHeight are zero until the first layout pass, so read them after
        /// Loaded or after UpdateLayout.
        /// </summary>
        double ICertificateAcceptance.ActualWidth
        {
            get { return base.ActualWidth; }
        }

        double ICertificateAcceptance.ActualHeight
        {
            get { return base.ActualHeight; }
        }

        /// <summary>
        /// A LayoutTransform is applied before layout, so surrounding elements make room for the
        /// transformed size, unlike RenderTransform.
        /// </summary>
        System.Windows.Media.Transform ICertificateAcceptance.LayoutTransform
        {
            get
            {
                return base.LayoutTransform;
            }
            set
            {
                base.LayoutTransform = value;
            }
        }

        /// <summary>
        /// Layout clamps the window's size between the minimum and maximum width and height, even
        /// when SizeToContent asks for more or less.
        /// </summary>
        double ICertificateAcceptance.MinWidth
        {
            get
            {
                return base.MinWidth;
            }
            set
            {
                base.MinWidth = value;
            }
        }

        double ICertificateAcceptance.MaxWidth
        {
            get
            {
                return base.MaxWidth;
            }
            set
            {
                base.MaxWidth = value;
            }
        }

        double ICertificateAcceptance.MinHeight
        {
            get
            {
                return base.MinHeight;
            }
            set
            {
                base.MinHeight = value;
            }
        }

        double ICertificateAcceptance.MaxHeight
        {
            get
            {
                return base.MaxHeight;
            }
            set
            {
                base.MaxHeight = value;
            }
        }

        /// <summary>
        /// RightToLeft mirrors the layout of the whole window, including the button row and the
        /// labels.
        /// </summary>
        System.Windows.FlowDirection ICertificateAcceptance.FlowDirection
        {
            get
            {
                return base.FlowDirection;
            }
            set
            {
                base.FlowDirection = value;
            }
        }

        /// <summary>
        /// The margin, horizontal and vertical alignment of a top-level window have little layout
        /// effect because no parent arranges it.
        /// </summary>
        Thickness ICertificateAcceptance.Margin
        {
            get
            {
                return base.Margin;
            }
            set
            {
                base.Margin = value;
            }
        }

        HorizontalAlignment ICertificateAcceptance.HorizontalAlignment
        {
            get
            {
                return base.HorizontalAlignment;
            }
            set
            {
                base.HorizontalAlignment = value;
            }
        }

        VerticalAlignment ICertificateAcceptance.VerticalAlignment
        {
            get
            {
                return base.VerticalAlignment;
            }
            set
            {
                base.VerticalAlignment = value;
            }
        }

        /// <summary>
        /// FocusVisualStyle draws the keyboard focus rectangle; null hides it.
        /// </summary>
        Style ICertificateAcceptance.FocusVisualStyle
        {
            get
            {
                return base.FocusVisualStyle;
            }
            set
            {
                base.FocusVisualStyle = value;
            }
        }

        /// <summary>
        /// Cursor applies while the mouse is over the window, and ForceCursor true makes it win
        /// over descendants' cursors.
        /// </summary>
        System.Windows.Input.Cursor ICertificateAcceptance.Cursor
        {
            get
            {
                return base.Cursor;
            }
            set
            {
                base.Cursor = value;
            }
        }

        bool ICertificateAcceptance.ForceCursor
        {
            get
            {
                return base.ForceCursor;
            }
            set
            {
                base.ForceCursor = value;
            }
        }

        /// <summary>
        /// IsInitialized turns true once initialization has finished, which for this window happens
        /// during InitializeComponent; IsLoaded turns true when Loaded is raised.
        /// </summary>
        bool ICertificateAcceptance.IsInitialized
        {
            get { return IsInitialized; }
        }

        bool ICertificateAcceptance.IsLoaded
        {
            get { return base.IsLoaded; }
        }

        /// <summary>
        /// ToolTip accepts a string or any element, and ContextMenu is opened by a right-click on
        /// the window.
        /// </summary>
        object ICertificateAcceptance.ToolTip
        {
            get
            {
                return base.ToolTip;
            }
            set
            {
                base.ToolTip = value;
            }
        }

        System.Windows.Controls.ContextMenu ICertificateAcceptance.ContextMenu
        {
            get
            {
                return base.ContextMenu;
            }
            set
            {
                base.ContextMenu = value;
            }
        }

        /// <summary>
        /// Parent is null for a top-level window; InputBindings and CommandBindings are live
        /// collections that can be added to.
        /// </summary>
        DependencyObject ICertificateAcceptance.Parent
        {
            get { return base.Parent; }
        }

        System.Windows.Input.InputBindingCollection ICertificateAcceptance.InputBindings
        {
            get { return base.InputBindings; }
        }

        System.Windows.Input.CommandBindingCollection ICertificateAcceptance.CommandBindings
        {
            get { return base.CommandBindings; }
        }

        /// <summary>
        /// AllowDrop must be true for the drag and drop events further down to be raised on this
        /// window as a drop target.
        /// </summary>
        bool ICertificateAcceptance.AllowDrop
        {
            get
            {
                return base.AllowDrop;
            }
            set
            {
                base.AllowDrop = value;
            }
        }

        /// <summary>
        /// DesiredSize is the result of the last Measure pass, and the two validity flags turn
        /// false once measure or arrange has been invalidated.
        /// </summary>
        Size ICertificateAcceptance.DesiredSize
        {
            get { return base.DesiredSize; }
        }

        bool ICertificateAcceptance.IsMeasureValid
        {
            get { return base.IsMeasureValid; }
        }

        bool ICertificateAcceptance.IsArrangeValid
        {
            get { return base.IsArrangeValid; }
        }

        /// <summary>
        /// RenderSize is normally written by the layout system, so a value set here is overwritten
        /// by the next arrange pass.
        /// </summary>
        Size ICertificateAcceptance.RenderSize
        {
            get
            {
                return base.RenderSize;
            }
            set
            {
                base.RenderSize = value;
            }
        }

        /// <summary>
        /// A RenderTransform is applied after layout, around the point RenderTransformOrigin gives
        /// in relative units, where (0.5, 0.5) is the center.
        /// </summary>
        System.Windows.Media.Transform ICertificateAcceptance.RenderTransform
        {
            get
            {
                return base.RenderTransform;
            }
            set
            {
                base.RenderTransform = value;
            }
        }

        System.Windows.Point ICertificateAcceptance.RenderTransformOrigin
        {
            get
            {
                return base.RenderTransformOrigin;
            }
            set
            {
                base.RenderTransformOrigin = value;
            }
        }

        /// <summary>
        /// These read-only flags report mouse or stylus capture by this window or any descendant,
        /// and whether an input method is active.
        /// </summary>
        bool ICertificateAcceptance.IsMouseCaptureWithin
        {
            get { return base.IsMouseCaptureWithin; }
        }

        bool ICertificateAcceptance.IsStylusCaptureWithin
        {
            get { return base.IsStylusCaptureWithin; }
        }

        bool ICertificateAcceptance.IsInputMethodEnabled
        {
            get { return base.IsInputMethodEnabled; }
        }

        /// <summary>
        /// Opacity runs from 0.0, fully transparent, to 1.0, opaque. For a top-level window, values
        /// below 1 need AllowsTransparency true to show through to the desktop.
        /// </summary>
        double ICertificateAcceptance.Opacity
        {
            get
            {
                return base.Opacity;
            }
            set
            {
                base.Opacity = value;
            }
        }

        /// <summary>
        /// BitmapEffect, Effect and their input change only how the window is drawn, not its
        /// layout.
        /// </summary>
        System.Windows.Media.Brush ICertificateAcceptance.OpacityMask
        {
            get
            {
                return base.OpacityMask;
            }
            set
            {
                base.OpacityMask = value;
            }
        }

        System.Windows.Media.Effects.BitmapEffect ICertificateAcceptance.BitmapEffect
        {
            get
            {
                return base.BitmapEffect;
            }
            set
            {
                base.BitmapEffect = value;
            }
        }

        System.Windows.Media.Effects.Effect ICertificateAcceptance.Effect
        {
            get
            {
                return base.Effect;
            }
            set
            {
                base.Effect = value;
            }
        }

        System.Windows.Media.Effects.BitmapEffectInput ICertificateAcceptance.BitmapEffectInput
        {
            get
            {
                return base.BitmapEffectInput;
            }
            set
            {
                base.BitmapEffectInput = value;
            }
        }

        /// <summary>
        /// A CacheMode such as a BitmapCache renders the window to a bitmap once, trading sharpness
        /// for drawing speed.
        /// </summary>
        System.Windows.Media.CacheMode ICertificateAcceptance.CacheMode
        {
            get
            {
                return base.CacheMode;
            }
            set
            {
                base.CacheMode = value;
            }
        }

        /// <summary>
        /// Uid identifies the element for localization tools and does not affect behavior.
        /// </summary>
        string ICertificateAcceptance.Uid
        {
            get
            {
                return base.Uid;
            }
            set
            {
                base.Uid = value;
            }
        }

        /// <summary>
        /// For a window, setting Visible shows it and Hidden hides it, the same as Show and Hide.
        /// </summary>
        Visibility ICertificateAcceptance.Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                base.Visibility = value;
            }
        }

        /// <summary>
        /// ClipToBounds and Clip cut away drawing outside the element's bounds or outside the given
        /// geometry.
        /// </summary>
        bool ICertificateAcceptance.ClipToBounds
        {
            get
            {
                return base.ClipToBounds;
            }
            set
            {
                base.ClipToBounds = value;
            }
        }

        System.Windows.Media.Geometry ICertificateAcceptance.Clip
        {
            get
            {
                return base.Clip;
            }
            set
            {
                base.Clip = value;
            }
        }

        /// <summary>
        /// Snapping aligns rendered edges to device pixels to keep the borders crisp.
        /// </summary>
        bool ICertificateAcceptance.SnapsToDevicePixels
        {
            get
            {
                return base.SnapsToDevicePixels;
            }
            set
            {
                base.SnapsToDevicePixels = value;
            }
        }

        /// <summary>
        /// IsFocused is true only when the window element itself has logical focus, not a
        /// descendant.
        /// </summary>
        bool ICertificateAcceptance.IsFocused
        {
            get { return base.IsFocused; }
        }

        /// <summary>
        /// The interface exposes a method named like a property setter, with no getter; it writes
        /// IsEnabled, and false disables input for the window and, through inheritance, all of its
        /// buttons.
        /// </summary>
        void ICertificateAcceptance.set_IsEnabled(bool value)
        {
            base.IsEnabled = value;
        }

        /// <summary>
        /// When false, the window is skipped by hit testing, so mouse and touch input pass through
        /// it.
        /// </summary>
        bool ICertificateAcceptance.IsHitTestVisible
        {
            get
            {
                return base.IsHitTestVisible;
            }
            set
            {
                base.IsHitTestVisible = value;
            }
        }

        bool ICertificateAcceptance.IsVisible
        {
            get { return base.IsVisible; }
        }

        /// <summary>
        /// IsVisible is true only when the window is actually shown on screen, whatever Visibility
        /// holds; PersistId is read-only.
        /// </summary>
        int ICertificateAcceptance.PersistId
        {
            get { return base.PersistId; }
        }

        /// <summary>
        /// Must be true before any of the Manipulation events further down are raised for touch
        /// input.
        /// </summary>
        bool ICertificateAcceptance.IsManipulationEnabled
        {
            get
            {
                return base.IsManipulationEnabled;
            }
            set
            {
                base.IsManipulationEnabled = value;
            }
        }

        /// <summary>
        /// These read-only members report touch devices over or captured by the window, either
        /// directly or within its descendants; they are empty when nothing touches it.
        /// </summary>
        bool ICertificateAcceptance.AreAnyTouchesOver
        {
            get { return base.AreAnyTouchesOver; }
        }

        bool ICertificateAcceptance.AreAnyTouchesDirectlyOver
        {
            get { return base.AreAnyTouchesDirectlyOver; }
        }

        bool ICertificateAcceptance.AreAnyTouchesCapturedWithin
        {
            get { return base.AreAnyTouchesCapturedWithin; }
        }

        bool ICertificateAcceptance.AreAnyTouchesCaptured
        {
            get { return base.AreAnyTouchesCaptured; }
        }

        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> ICertificateAcceptance.TouchesCaptured
        {
            get { return base.TouchesCaptured; }
        }

        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> ICertificateAcceptance.TouchesCapturedWithin
        {
            get { return base.TouchesCapturedWithin; }
        }

        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> ICertificateAcceptance.TouchesOver
        {
            get { return base.TouchesOver; }
        }

        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> ICertificateAcceptance.TouchesDirectlyOver
        {
            get { return base.TouchesDirectlyOver; }
        }

        /// <summary>
        /// DependencyObjectType describes the runtime type for the property system, and IsSealed is
        /// false for a window, so its values can change.
        /// </summary>
        System.Windows.DependencyObjectType ICertificateAcceptance.DependencyObjectType
        {
            get { return base.DependencyObjectType; }
        }

        bool ICertificateAcceptance.IsSealed
        {
            get { return base.IsSealed; }
        }

        /// <summary>
        /// Every member here must be used on the thread this Dispatcher belongs to. From another
        /// thread, marshal calls through Dispatcher.Invoke or BeginInvoke.
        /// </summary>
        System.Windows.Threading.Dispatcher ICertificateAcceptance.Dispatcher
        {
            get { return base.Dispatcher; }
        }

        /// <summary>
        /// Subscriptions go straight onto the window's own event, so a handler added through the
        /// interface can be removed through the class and the other way round. SourceInitialized is
        /// raised once the native window handle exists, before Activated and Loaded.
        /// </summary>
        event System.EventHandler ICertificateAcceptance.SourceInitialized
        {
            add
            {
                SourceInitialized += value;
            }
            remove
            {
                SourceInitialized -= value;
            }
        }

        /// <summary>
        /// Activated and Deactivated fire each time the window gains or loses foreground status, so
        /// they can fire many times while the prompt is open.
        /// </summary>
        event System.EventHandler ICertificateAcceptance.Activated
        {
            add
            {
                Activated += value;
            }
            remove
            {
                Activated -= value;
            }
        }

        event System.EventHandler ICertificateAcceptance.Deactivated
        {
            add
            {
                Deactivated += value;
            }
            remove
            {
                Deactivated -= value;
            }
        }

        /// <summary>
        /// StateChanged follows WindowState changes and LocationChanged follows moves of Top or
        /// Left.
        /// </summary>
        event System.EventHandler ICertificateAcceptance.StateChanged
        {
            add
            {
                StateChanged += value;
            }
            remove
            {
                StateChanged -= value;
            }
        }

        event System.EventHandler ICertificateAcceptance.LocationChanged
        {
            add
            {
                LocationChanged += value;
            }
            remove
            {
                LocationChanged -= value;
            }
        }

        /// <summary>
        /// A Closing handler can set Cancel on its CancelEventArgs to true to keep the window open,
        /// for example to reject closing through the title bar without a button choice.
        /// </summary>
        event System.ComponentModel.CancelEventHandler ICertificateAcceptance.Closing
        {
            add
            {
                Closing += value;
            }
            remove
            {
                Closing -= value;
            }
        }

        /// <summary>
        /// Closed fires after closing has completed; the window cannot be shown again from here.
        /// </summary>
        event System.EventHandler ICertificateAcceptance.Closed
        {
            add
            {
                Closed += value;
            }
            remove
            {
                Closed -= value;
            }
        }

        /// <summary>
        /// The Preview event tunnels from the window down before the bubbling MouseDoubleClick
        /// below, so a handler here that marks the event handled suppresses it for the bubbling
        /// handlers.
        /// </summary>
        event System.Windows.Input.MouseButtonEventHandler ICertificateAcceptance.PreviewMouseDoubleClick
        {
            add
            {
                base.PreviewMouseDoubleClick += value;
            }
            remove
            {
                base.PreviewMouseDoubleClick -= value;
            }
        }

        event System.Windows.Input.MouseButtonEventHandler ICertificateAcceptance.MouseDoubleClick
        {
            add
            {
                base.MouseDoubleClick += value;
            }
            remove
            {
                base.MouseDoubleClick -= value;
            }
        }

        /// <summary>
        /// The ShouldSerialize methods report whether a value differs from its default, which XAML
        /// writers use to decide what to save.
        /// </summary>
        bool ICertificateAcceptance.ShouldSerializeStyle()
        {
            return base.ShouldSerializeStyle();
        }

        /// <summary>
        /// ApplyTemplate builds the visual tree from the Template now instead of at the next layout
        /// pass, and returns true if new visuals were created.
        /// </summary>
        bool ICertificateAcceptance.ApplyTemplate()
        {
            return base.ApplyTemplate();
        }

        /// <summary>
        /// The overload without a HandoffBehavior uses SnapshotAndReplace, so a running animation
        /// on the same property is replaced.
        /// </summary>
        void ICertificateAcceptance.BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard)
        {
            base.BeginStoryboard(storyboard);
        }

        void ICertificateAcceptance.BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard, System.Windows.Media.Animation.HandoffBehavior handoffBehavior)
        {
            base.BeginStoryboard(storyboard, handoffBehavior);
        }

        /// <summary>
        /// Passing isControllable true lets the storyboard later be paused, resumed or stopped
        /// through this window.
        /// </summary>
        void ICertificateAcceptance.BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard, System.Windows.Media.Animation.HandoffBehavior handoffBehavior, bool isControllable)
        {
            base.BeginStoryboard(storyboard, handoffBehavior, isControllable);
        }

        bool ICertificateAcceptance.ShouldSerializeTriggers()
        {
            return base.ShouldSerializeTriggers();
        }

        bool ICertificateAcceptance.ShouldSerializeResources()
        {
            return base.ShouldSerializeResources();
        }

        /// <summary>
        /// FindResource throws a ResourceReferenceKeyNotFoundException when no dictionary up the
        /// chain holds the key. The TryFindResource form below returns null instead.
        /// </summary>
        object ICertificateAcceptance.FindResource(object resourceKey)
        {
            return base.FindResource(resourceKey);
        }

        object ICertificateAcceptance.TryFindResource(object resourceKey)
        {
            return base.TryFindResource(resourceKey);
        }

        /// <summary>
        /// Works like a DynamicResource reference: the property follows later changes to the
        /// resource with that name.
        /// </summary>
        void ICertificateAcceptance.SetResourceReference(DependencyProperty dp, object name)
        {
            base.SetResourceReference(dp, name);
        }

        System.Windows.Data.BindingExpression ICertificateAcceptance.GetBindingExpression(DependencyProperty dp)
        {
            return base.GetBindingExpression(dp);
        }

        /// <summary>
        /// Returns the binding expression, which can force updates with UpdateTarget or
        /// UpdateSource.
        /// </summary>
        System.Windows.Data.BindingExpressionBase ICertificateAcceptance.SetBinding(DependencyProperty dp, System.Windows.Data.BindingBase binding)
        {
            return base.SetBinding(dp, binding);
        }

        /// <summary>
        /// The string overload binds the property to that path on the DataContext.
        /// </summary>
        System.Windows.Data.BindingExpression ICertificateAcceptance.SetBinding(DependencyProperty dp, string path)
        {
            return base.SetBinding(dp, path);
        }

        /// <summary>
        /// BringIntoView asks enclosing scroll viewers to scroll the window or the given rectangle
        /// into sight, which has no effect for a top-level window without one.
        /// </summary>
        void ICertificateAcceptance.BringIntoView()
        {
            base.BringIntoView();
        }

        void ICertificateAcceptance.BringIntoView(System.Windows.Rect targetRectangle)
        {
            base.BringIntoView(targetRectangle);
        }

        /// <summary>
        /// Names live in the window's XAML name scope. Registering a name that already exists
        /// throws, so UnregisterName must run first.
        /// </summary>
        void ICertificateAcceptance.RegisterName(string name, object scopedElement)
        {
            base.RegisterName(name, scopedElement);
        }

        void ICertificateAcceptance.UnregisterName(string name)
        {
            base.UnregisterName(name);
        }

        /// <summary>
        /// FindName searches that name scope and returns null for an unknown name.
        /// </summary>
        object ICertificateAcceptance.FindName(string name)
        {
            return base.FindName(name);
        }

        /// <summary>
        /// Reloads the theme's default style, for example after OverridesDefaultStyle changes.
        /// </summary>
        void ICertificateAcceptance.UpdateDefaultStyle()
        {
            base.UpdateDefaultStyle();
        }

        /// <summary>
        /// TargetUpdated and SourceUpdated fire only for bindings whose NotifyOnTargetUpdated or
        /// NotifyOnSourceUpdated is true.
        /// </summary>
        event EventHandler<System.Windows.Data.DataTransferEventArgs> ICertificateAcceptance.TargetUpdated
        {
            add
            {
                base.TargetUpdated += value;
            }
            remove
            {
                base.TargetUpdated -= value;
            }
        }

        event EventHandler<System.Windows.Data.DataTransferEventArgs> ICertificateAcceptance.SourceUpdated
        {
            add
            {
                base.SourceUpdated += value;
            }
            remove
            {
                base.SourceUpdated -= value;
            }
        }

        /// <summary>
        /// DataContextChanged also fires when an inherited DataContext changes, not only a local
        /// one.
        /// </summary>
        event DependencyPropertyChangedEventHandler ICertificateAcceptance.DataContextChanged
        {
            add
            {
                base.DataContextChanged += value;
            }
            remove
            {
                base.DataContextChanged -= value;
            }
        }

        /// <summary>
        /// RequestBringIntoView bubbles up from descendants that call BringIntoView.
        /// </summary>
        event System.Windows.RequestBringIntoViewEventHandler ICertificateAcceptance.RequestBringIntoView
        {
            add
            {
                base.RequestBringIntoView += value;
            }
            remove
            {
                base.RequestBringIntoView -= value;
            }
        }

        /// <summary>
        /// SizeChanged fires after layout when ActualWidth or ActualHeight changes, and Initialized
        /// fires once initialization is complete.
        /// </summary>
        event SizeChangedEventHandler ICertificateAcceptance.SizeChanged
        {
            add
            {
                base.SizeChanged += value;
            }
            remove
            {
                base.SizeChanged -= value;
            }
        }

        event EventHandler ICertificateAcceptance.Initialized
        {
            add
            {
                base.Initialized += value;
            }
            remove
            {
                base.Initialized -= value;
            }
        }

        /// <summary>
        /// Loaded fires when the window is laid out and ready to render, after SourceInitialized;
        /// Unloaded fires when it leaves the tree.
        /// </summary>
        event RoutedEventHandler ICertificateAcceptance.Loaded
        {
            add
            {
                base.Loaded += value;
            }
            remove
            {
                base.Loaded -= value;
            }
        }

        event RoutedEventHandler ICertificateAcceptance.Unloaded
        {
            add
            {
                base.Unloaded += value;
            }
            remove
            {
                base.Unloaded -= value;
            }
        }

        /// <summary>
        /// Tooltip and context menu handlers can mark their event handled to stop the tooltip or
        /// menu from opening or closing.
        /// </summary>
        event ToolTipEventHandler ICertificateAcceptance.ToolTipOpening
        {
            add
            {
                base.ToolTipOpening += value;
            }
            remove
            {
                base.ToolTipOpening -= value;
            }
        }

        event ToolTipEventHandler ICertificateAcceptance.ToolTipClosing
        {
            add
            {
                base.ToolTipClosing += value;
            }
            remove
            {
                base.ToolTipClosing -= value;
            }
        }

        event System.Windows.Controls.ContextMenuEventHandler ICertificateAcceptance.ContextMenuOpening
        {
            add
            {
                base.ContextMenuOpening += value;
            }
            remove
            {
                base.ContextMenuOpening -= value;
            }
        }

        event System.Windows.Controls.ContextMenuEventHandler ICertificateAcceptance.ContextMenuClosing
        {
            add
            {
                base.ContextMenuClosing += value;
            }
            remove
            {
                base.ContextMenuClosing -= value;
            }
        }

        /// <summary>
        /// Report whether the input or command bindings differ from their defaults and would be
        /// saved to XAML.
        /// </summary>
        bool ICertificateAcceptance.ShouldSerializeInputBindings()
        {
            return base.ShouldSerializeInputBindings();
        }

        bool ICertificateAcceptance.ShouldSerializeCommandBindings()
        {
            return base.ShouldSerializeCommandBindings();
        }

        /// <summary>
        /// With handledEventsToo true, the handler also runs for routed events that an earlier
        /// handler already marked handled.
        /// </summary>
        void ICertificateAcceptance.AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            base.AddHandler(routedEvent, handler, handledEventsToo);
        }

        void ICertificateAcceptance.AddToEventRoute(System.Windows.EventRoute route, RoutedEventArgs e)
        {
            base.AddToEventRoute(route, e);
        }

        /// <summary>
        /// Invalidation only marks the window dirty; the new measure, arrange or render happens on
        /// the next layout pass of the dispatcher.
        /// </summary>
        void ICertificateAcceptance.InvalidateMeasure()
        {
            base.InvalidateMeasure();
        }

        void ICertificateAcceptance.InvalidateArrange()
        {
            base.InvalidateArrange();
        }

        void ICertificateAcceptance.InvalidateVisual()
        {
            base.InvalidateVisual();
        }

        /// <summary>
        /// Measure and Arrange run one layout step directly with the given sizes; layout code
        /// normally calls them, not the prompt's caller.
        /// </summary>
        void ICertificateAcceptance.Measure(Size availableSize)
        {
            base.Measure(availableSize);
        }

        void ICertificateAcceptance.Arrange(Rect finalRect)
        {
            base.Arrange(finalRect);
        }

        /// <summary>
        /// UpdateLayout forces any pending measure and arrange to finish now, so ActualWidth and
        /// similar values are current when it returns.
        /// </summary>
        void ICertificateAcceptance.UpdateLayout()
        {
            base.UpdateLayout();
        }

        /// <summary>
        /// Converts a point from this window's coordinates into those of relativeTo, which must
        /// share a visual tree with it.
        /// </summary>
        Point ICertificateAcceptance.TranslatePoint(Point point, UIElement relativeTo)
        {
            return base.TranslatePoint(point, relativeTo);
        }

        /// <summary>
        /// InputHitTest returns the topmost input element at the point, or null when nothing there
        /// takes input.
        /// </summary>
        System.Windows.IInputElement ICertificateAcceptance.InputHitTest(Point point)
        {
            return base.InputHitTest(point);
        }

        /// <summary>
        /// CaptureTouch returns true when this window now receives all events from that touch
        /// device; ReleaseAllTouchCaptures frees every one.
        /// </summary>
        bool ICertificateAcceptance.CaptureTouch(System.Windows.Input.TouchDevice touchDevice)
        {
            return base.CaptureTouch(touchDevice);
        }

        bool ICertificateAcceptance.ReleaseTouchCapture(System.Windows.Input.TouchDevice touchDevice)
        {
            return base.ReleaseTouchCapture(touchDevice);
        }

        void ICertificateAcceptance.ReleaseAllTouchCaptures()
        {
            base.ReleaseAllTouchCaptures();
        }

        /// <summary>
        /// Each mouse Preview event tunnels before its bubbling partner. A handler that marks the
        /// Preview event handled keeps the matching bubbling event from the button handlers unless
        /// they were added with handledEventsToo.
        /// </summary>
        event System.Windows.Input.MouseButtonEventHandler ICertificateAcceptance.PreviewMouseDown
        {
            add
            {
                base.PreviewMouseDown += value;
            }
            remove
            {
                base.PreviewMouseDown -= value;
            }
        }

        event System.Windows.Input.MouseButtonEventHandler ICertificateAcceptance.MouseDown
        {
            add
            {
                base.MouseDown += value;
            }
            remove
            {
                base.MouseDown -= value;
            }
        }

        event System.Windows.Input.MouseButtonEventHandler ICertificateAcceptance.PreviewMouseUp
        {
            add
            {
                base.PreviewMouseUp += value;
            }
            remove
            {
                base.PreviewMouseUp -= value;
            }
        }

        event System.Windows.Input.MouseButtonEventHandler ICertificateAcceptance.MouseUp
        {
            add
            {
                base.MouseUp += value;
            }
            remove
            {
                base.MouseUp -= value;
            }
        }

        /// <summary>
        /// QueryCursor lets a handler set the cursor shown as the mouse moves.
        /// </summary>
        event System.Windows.Input.QueryCursorEventHandler ICertificateAcceptance.QueryCursor
        {
            add
            {
                base.QueryCursor += value;
            }
            remove
            {
                base.QueryCursor -= value;
            }
        }

        /// <summary>
        /// QueryContinueDrag and GiveFeedback are raised on the drag source, while the Drag and
        /// Drop events below are raised on the target.
        /// </summary>
        event QueryContinueDragEventHandler ICertificateAcceptance.PreviewQueryContinueDrag
        {
            add
            {
                base.PreviewQueryContinueDrag += value;
            }
            remove
            {
                base.PreviewQueryContinueDrag -= value;
            }
        }

        event QueryContinueDragEventHandler ICertificateAcceptance.QueryContinueDrag
        {
            add
            {
                base.QueryContinueDrag += value;
            }
            remove
            {
                base.QueryContinueDrag -= value;
            }
        }

        event GiveFeedbackEventHandler ICertificateAcceptance.PreviewGiveFeedback
        {
            add
            {
                base.PreviewGiveFeedback += value;
            }
            remove
            {
                base.PreviewGiveFeedback -= value;
            }
        }

        event GiveFeedbackEventHandler ICertificateAcceptance.GiveFeedback
        {
            add
            {
                base.GiveFeedback += value;
            }
            remove
            {
                base.GiveFeedback -= value;
            }
        }

        /// <summary>
        /// The drag events are raised on this window as a drop target only while AllowDrop is true.
        /// </summary>
        event DragEventHandler ICertificateAcceptance.PreviewDragEnter
        {
            add
            {
                base.PreviewDragEnter += value;
            }
            remove
            {
                base.PreviewDragEnter -= value;
            }
        }

        event DragEventHandler ICertificateAcceptance.DragEnter
        {
            add
            {
                base.DragEnter += value;
            }
            remove
            {
                base.DragEnter -= value;
            }
        }

        event DragEventHandler ICertificateAcceptance.PreviewDragOver
        {
            add
            {
                base.PreviewDragOver += value;
            }
            remove
            {
                base.PreviewDragOver -= value;
            }
        }

        event DragEventHandler ICertificateAcceptance.DragOver
        {
            add
            {
                base.DragOver += value;
            }
            remove
            {
                base.DragOver -= value;
            }
        }

        event DragEventHandler ICertificateAcceptance.PreviewDragLeave
        {
            add
            {
                base.PreviewDragLeave += value;
            }
            remove
            {
                base.PreviewDragLeave -= value;
            }
        }

        event DragEventHandler ICertificateAcceptance.DragLeave
        {
            add
            {
                base.DragLeave += value;
            }
            remove
            {
                base.DragLeave -= value;
            }
        }

        /// <summary>
        /// Drop fires when data is released over the window; a PreviewDrop handler that marks it
        /// handled keeps the bubbling Drop handlers from running.
        /// </summary>
        event DragEventHandler ICertificateAcceptance.PreviewDrop
        {
            add
            {
                base.PreviewDrop += value;
            }
            remove
            {
                base.PreviewDrop -= value;
            }
        }

        event DragEventHandler ICertificateAcceptance.Drop
        {
            add
            {
                base.Drop += value;
            }
            remove
            {
                base.Drop -= value;
            }
        }

        /// <summary>
        /// Touch events follow the same tunnel-then-bubble order as the mouse events, one pair per
        /// touch device.
        /// </summary>
        event EventHandler<System.Windows.Input.TouchEventArgs> ICertificateAcceptance.PreviewTouchDown
        {
            add
            {
                base.PreviewTouchDown += value;
            }
            remove
            {
                base.PreviewTouchDown -= value;
            }
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> ICertificateAcceptance.TouchDown
        {
            add
            {
                base.TouchDown += value;
            }
            remove
            {
                base.TouchDown -= value;
            }
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> ICertificateAcceptance.PreviewTouchMove
        {
            add
            {
                base.PreviewTouchMove += value;
            }
            remove
            {
                base.PreviewTouchMove -= value;
            }
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> ICertificateAcceptance.TouchMove
        {
            add
            {
                base.TouchMove += value;
            }
            remove
            {
                base.TouchMove -= value;
            }
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> ICertificateAcceptance.PreviewTouchUp
        {
            add
            {
                base.PreviewTouchUp += value;
            }
            remove
            {
                base.PreviewTouchUp -= value;
            }
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> ICertificateAcceptance.TouchUp
        {
            add
            {
                base.TouchUp += value;
            }
            remove
            {
                base.TouchUp -= value;
            }
        }

        /// <summary>
        /// Capture events fire when a touch device is captured to or released from this window.
        /// </summary>
        event EventHandler<System.Windows.Input.TouchEventArgs> ICertificateAcceptance.GotTouchCapture
        {
            add
            {
                base.GotTouchCapture += value;
            }
            remove
            {
                base.GotTouchCapture -= value;
            }
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> ICertificateAcceptance.LostTouchCapture
        {
            add
            {
                base.LostTouchCapture += value;
            }
            remove
            {
                base.LostTouchCapture -= value;
            }
        }

        /// <summary>
        /// TouchEnter and TouchLeave fire as a touch point crosses the window's bounds.
        /// </summary>
        event EventHandler<System.Windows.Input.TouchEventArgs> ICertificateAcceptance.TouchEnter
        {
            add
            {
                base.TouchEnter += value;
            }
            remove
            {
                base.TouchEnter -= value;
            }
        }

        event EventHandler<System.Windows.Input.TouchEventArgs> ICertificateAcceptance.TouchLeave
        {
            add
            {
                base.TouchLeave += value;
            }
            remove
            {
                base.TouchLeave -= value;
            }
        }

        /// <summary>
        /// The property-changed events fire whenever the named flag flips, for example
        /// IsMouseDirectlyOver turning true when the mouse enters the window itself rather than a
        /// child.
        /// </summary>
        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsMouseDirectlyOverChanged
        {
            add
            {
                base.IsMouseDirectlyOverChanged += value;
            }
            remove
            {
                base.IsMouseDirectlyOverChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsKeyboardFocusWithinChanged
        {
            add
            {
                base.IsKeyboardFocusWithinChanged += value;
            }
            remove
            {
                base.IsKeyboardFocusWithinChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsMouseCapturedChanged
        {
            add
            {
                base.IsMouseCapturedChanged += value;
            }
            remove
            {
                base.IsMouseCapturedChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsMouseCaptureWithinChanged
        {
            add
            {
                base.IsMouseCaptureWithinChanged += value;
            }
            remove
            {
                base.IsMouseCaptureWithinChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsStylusDirectlyOverChanged
        {
            add
            {
                base.IsStylusDirectlyOverChanged += value;
            }
            remove
            {
                base.IsStylusDirectlyOverChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsStylusCapturedChanged
        {
            add
            {
                base.IsStylusCapturedChanged += value;
            }
            remove
            {
                base.IsStylusCapturedChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsStylusCaptureWithinChanged
        {
            add
            {
                base.IsStylusCaptureWithinChanged += value;
            }
            remove
            {
                base.IsStylusCaptureWithinChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsKeyboardFocusedChanged
        {
            add
            {
                base.IsKeyboardFocusedChanged += value;
            }
            remove
            {
                base.IsKeyboardFocusedChanged -= value;
            }
        }

        /// <summary>
        /// LayoutUpdated is not routed and fires after any layout pass on the dispatcher, not only
        /// this window's, so handlers should stay cheap.
        /// </summary>
        event EventHandler ICertificateAcceptance.LayoutUpdated
        {
            add
            {
                base.LayoutUpdated += value;
            }
            remove
            {
                base.LayoutUpdated -= value;
            }
        }

        /// <summary>
        /// GotFocus and LostFocus are routed and bubble up from descendants, so they also fire when
        /// a button inside the window gains focus.
        /// </summary>
        event RoutedEventHandler ICertificateAcceptance.GotFocus
        {
            add
            {
                base.GotFocus += value;
            }
            remove
            {
                base.GotFocus -= value;
            }
        }

        event RoutedEventHandler ICertificateAcceptance.LostFocus
        {
            add
            {
                base.LostFocus += value;
            }
            remove
            {
                base.LostFocus -= value;
            }
        }

        /// <summary>
        /// Each of these fires when the matching property actually changes value, not when it is
        /// set to the same value.
        /// </summary>
        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsEnabledChanged
        {
            add
            {
                base.IsEnabledChanged += value;
            }
            remove
            {
                base.IsEnabledChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsHitTestVisibleChanged
        {
            add
            {
                base.IsHitTestVisibleChanged += value;
            }
            remove
            {
                base.IsHitTestVisibleChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler ICertificateAcceptance.IsVisibleChanged
        {
            add
            {
                base.IsVisibleChanged += value;
            }
            remove
            {
                base.IsVisibleChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler ICertificateAcceptance.FocusableChanged
        {
            add
            {
                base.FocusableChanged += value;
            }
            remove
            {
                base.FocusableChanged -= value;
            }
        }

        /// <summary>
        /// The manipulation events fire in the order Starting, Started, Delta, InertiaStarting and
        /// Completed, and only while IsManipulationEnabled is true.
        /// </summary>
        event EventHandler<System.Windows.Input.ManipulationStartingEventArgs> ICertificateAcceptance.ManipulationStarting
        {
            add
            {
                base.ManipulationStarting += value;
            }
            remove
            {
                base.ManipulationStarting -= value;
            }
        }

        event EventHandler<System.Windows.Input.ManipulationStartedEventArgs> ICertificateAcceptance.ManipulationStarted
        {
            add
            {
                base.ManipulationStarted += value;
            }
            remove
            {
                base.ManipulationStarted -= value;
            }
        }

        event EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> ICertificateAcceptance.ManipulationDelta
        {
            add
            {
                base.ManipulationDelta += value;
            }
            remove
            {
                base.ManipulationDelta -= value;
            }
        }

        event EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> ICertificateAcceptance.ManipulationInertiaStarting
        {
            add
            {
                base.ManipulationInertiaStarting += value;
            }
            remove
            {
                base.ManipulationInertiaStarting -= value;
            }
        }

        /// <summary>
        /// ManipulationBoundaryFeedback fires when a manipulation runs past the edge of its
        /// container.
        /// </summary>
        event EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ICertificateAcceptance.ManipulationBoundaryFeedback
        {
            add
            {
                base.ManipulationBoundaryFeedback += value;
            }
            remove
            {
                base.ManipulationBoundaryFeedback -= value;
            }
        }

        event EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> ICertificateAcceptance.ManipulationCompleted
        {
            add
            {
                base.ManipulationCompleted += value;
            }
            remove
            {
                base.ManipulationCompleted -= value;
            }
        }

        /// <summary>
        /// Both checks walk the visual tree and return false for unrelated objects.
        /// </summary>
        bool ICertificateAcceptance.IsAncestorOf(DependencyObject descendant)
        {
            return base.IsAncestorOf(descendant);
        }

        bool ICertificateAcceptance.IsDescendantOf(DependencyObject ancestor)
        {
            return base.IsDescendantOf(ancestor);
        }

        /// <summary>
        /// Returns the nearest visual that contains both elements, or null when they share no
        /// ancestor.
        /// </summary>
        DependencyObject ICertificateAcceptance.FindCommonVisualAncestor(DependencyObject otherVisual)
        {
            return base.FindCommonVisualAncestor(otherVisual);
        }

        /// <summary>
        /// TransformToAncestor throws an InvalidOperationException when the given visual is not an
        /// ancestor of this window.
        /// </summary>
        System.Windows.Media.GeneralTransform ICertificateAcceptance.TransformToAncestor(System.Windows.Media.Visual ancestor)
        {
            return base.TransformToAncestor(ancestor);
        }

        System.Windows.Media.Media3D.GeneralTransform2DTo3D ICertificateAcceptance.TransformToAncestor(System.Windows.Media.Media3D.Visual3D ancestor)
        {
            return base.TransformToAncestor(ancestor);
        }

        /// <summary>
        /// TransformToDescendant and TransformToVisual return transforms that map points between
        /// the two coordinate spaces.
        /// </summary>
        System.Windows.Media.GeneralTransform ICertificateAcceptance.TransformToDescendant(System.Windows.Media.Visual descendant)
        {
            return base.TransformToDescendant(descendant);
        }

        System.Windows.Media.GeneralTransform ICertificateAcceptance.TransformToVisual(System.Windows.Media.Visual visual)
        {
            return base.TransformToVisual(visual);
        }

        /// <summary>
        /// Screen conversion needs a presentation source, so it throws before the window has been
        /// shown.
        /// </summary>
        Point ICertificateAcceptance.PointToScreen(Point point)
        {
            return base.PointToScreen(point);
        }

        Point ICertificateAcceptance.PointFromScreen(Point point)
        {
            return base.PointFromScreen(point);
        }

        /// <summary>
        /// GetValue returns the effective value after styles, bindings, inheritance and animation
        /// have been applied.
        /// </summary>
        object ICertificateAcceptance.GetValue(DependencyProperty dp)
        {
            return base.GetValue(dp);
        }

        /// <summary>
        /// SetValue writes a local value, which replaces any binding on that property.
        /// </summary>
        void ICertificateAcceptance.SetValue(DependencyProperty dp, object value)
        {
            base.SetValue(dp, value);
        }

        /// <summary>
        /// SetCurrentValue changes the effective value while keeping a binding or style in place,
        /// so a later source update can still overwrite it.
        /// </summary>
        void ICertificateAcceptance.SetCurrentValue(DependencyProperty dp, object value)
        {
            base.SetCurrentValue(dp, value);
        }

        /// <summary>
        /// The key overload writes read-only dependency properties; only code holding the
        /// DependencyPropertyKey can call it.
        /// </summary>
        void ICertificateAcceptance.SetValue(DependencyPropertyKey key, object value)
        {
            base.SetValue(key, value);
        }

        /// <summary>
        /// Clearing removes the local value, so the property falls back to its style, inherited or
        /// default value.
        /// </summary>
        void ICertificateAcceptance.ClearValue(DependencyProperty dp)
        {
            base.ClearValue(dp);
        }

        void ICertificateAcceptance.ClearValue(DependencyPropertyKey key)
        {
            base.ClearValue(key);
        }

        /// <summary>
        /// CoerceValue reruns the property's coercion callback, and InvalidateProperty recomputes
        /// the effective value from all sources.
        /// </summary>
        void ICertificateAcceptance.CoerceValue(DependencyProperty dp)
        {
            base.CoerceValue(dp);
        }

        void ICertificateAcceptance.InvalidateProperty(DependencyProperty dp)
        {
            base.InvalidateProperty(dp);
        }

        /// <summary>
        /// ReadLocalValue returns DependencyProperty.UnsetValue when no local value is set, not the
        /// property's default.
        /// </summary>
        object ICertificateAcceptance.ReadLocalValue(DependencyProperty dp)
        {
            return base.ReadLocalValue(dp);
        }

        /// <summary>
        /// Enumerates only the properties that have a local value on this window.
        /// </summary>
        LocalValueEnumerator ICertificateAcceptance.GetLocalValueEnumerator()
        {
            return base.GetLocalValueEnumerator();
        }

        /// <summary>
        /// CheckAccess returns true only on the window's own dispatcher thread, and VerifyAccess
        /// throws an InvalidOperationException everywhere else.
        /// </summary>
        bool ICertificateAcceptance.CheckAccess()
        {
            return base.CheckAccess();
        }

        void ICertificateAcceptance.VerifyAccess()
        {
            base.VerifyAccess();
        }

        #endregion ICertificateAcceptance Members

        /// <summary>
        /// Dispose does not call Close; it only ends the dispatcher, so any open prompt stays in
        /// whatever state it was in.
        /// </summary>
        public void Dispose()
        {
            // InvokeShutdown stops the dispatcher of the thread that created this window. Every
            // window and control on that thread then stops processing input and queued work, and a
            // dispatcher that has shut down cannot be restarted on that thread.
            this.Dispatcher.InvokeShutdown();
        }
    }
}
