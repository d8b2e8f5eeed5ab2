/*
 * Backs a WPF settings panel for one card terminal. The settings are stored as attributes of an
 * XML element under Devices/Pinpads in the integrator's parameter document. The constructor copies
 * those attributes into the panel's check boxes, text boxes and combo boxes. Save validates the
 * inputs, writes them back and rebuilds the shared _easyIntegrator.TheDevice through SetDevice.
 * The action button saves first and then runs a connection test, swipe tests, a reboot, an image
 * upload or download, a terminal clock update or a settings dump. The _ignore flag stops the
 * device-selection check box handlers from acting while code, rather than the user, changes that
 * box.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZalraVex.Interface;
using ZalraVex.Interface.Properties;
using RentaLia.Interfaces;
using HardwareLibrary;
using IOC;
using Messaging;
using Messaging.Messages;
using Microsoft.Win32;
using SimpleInjector;
using SimpleInjector.Lifestyles;
using Color = System.Windows.Media.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using DataTemplateSelector = System.Windows.Controls.DataTemplateSelector;
using ScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using TextBox = System.Windows.Controls.TextBox;
using Visibility = System.Windows.Visibility;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using FontStyle = System.Windows.FontStyle;


namespace RentaLia {
    public partial class Mt30SControl : System.Windows.Controls.UserControl, IMt30SControl, IDeviceControl, IDisposable {
        #region Public Properties

        /// <summary>
        /// Attribute names on _elem. The constructor reads them and Save writes them, so a renamed
        /// value changes which attribute both sides use. The attribute text can differ from the
        /// field name, as EnableLogging shows.
        /// </summary>
        public static string Comport = "Port";
        public static string SwipeTimeout = "SwipeTimeout";
        public static string SignatureTimeout = "SignatureTimeout";
        public static string RequestSignature = "RequestSignature";
        public static string ShowSignature = "ShowSignature";
        public static string BaudRate = "BaudRate";
        /// <summary>
        /// Read only by the constructor, where a true value forces token method index 1. Save never
        /// writes this attribute; it stores the chosen index under TokenMethod instead.
        /// </summary>
        public static string Gettoken = "GetToken";
        public static string Defaulttotoken = "DefaultToToken";
        public static string EnableDupCheck = "EnableDupCheck";
        public static string SkipSignatureDefault = "SkipSignatureDefault";
        public static string EnableLogging = "EnablePosLinkLogging";
        public static string DefaultToManual = "DefaultToManual";
        public static string ShortToken = "ShortToken";
        public static string HighQualitySgn = "HighQualitySgn";

        #endregion
        /// <summary>
        /// Shared integrator object. It supplies the settings document, ConfigFields, Log and the
        /// TheDevice slot that SetDevice and several actions replace.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;
        /// <summary>
        /// This device's own settings element. Each setting is an attribute on it.
        /// </summary>
        private readonly System.Xml.XmlElement _elem;
        /// <summary>
        /// Parent element for all terminal types. Its SelectedDevice attribute records which one is
        /// active, so it is shared with other device panels.
        /// </summary>
        private readonly System.Xml.XmlElement _pinpads;
        /// <summary>
        /// Value written into SelectedDevice when this device is chosen. The constructor and
        /// UpdateSelectedDeviceState compare against it to decide whether cbSelectDevice is
        /// checked.
        /// </summary>
        private const string DeviceName = "PAX MT30-S";
        private const string Ip = "IP";
        private const string TcpPort = "TCPPort";
        /// <summary>
        /// Shown in tbIpPort when the stored TCP port is blank. It is persisted only when Save
        /// later writes the text box.
        /// </summary>
        private const string DefaultTcpPort = "10009";
        /// <summary>
        /// CommType values accepted from the stored attribute. In cbCommType, index 2 is treated as
        /// the serial option by Save and CbCommType_OnSelectionChanged, and lower indexes as
        /// network options.
        /// </summary>
        private const string SSL = "SSL";
        private const string TCP = "TCP";
        private const string COM = "COM";
        private const string ComType = "CommType";
        private const string TokenMethod = "TokenMethod";
        private const string ManualEntryAllowed = "AllowManualEntry";
        private const string DisableManualEntryOnDevice = "DisableManualEntryOnDevice";

        /// <summary>
        /// Lets the host enable or disable the duplicate-check box. Because Save writes
        /// EnableDupCheck only while the box is enabled, disabling it leaves the stored attribute
        /// as it was.
        /// </summary>
        public bool DupCheckControlIsEnabled
        {
            get { return cbDupCheckEnabled.IsEnabled; }
            set
            {
                cbDupCheckEnabled.IsEnabled = value;

                // A disabled box is forced unchecked so it never shows a checked state the user
                // cannot change.
                if (!cbDupCheckEnabled.IsEnabled) cbDupCheckEnabled.IsChecked = false;
            }
        }

        /// <summary>
        /// Starts true so the Checked/Unchecked events raised while the constructor sets
        /// cbSelectDevice do not reach UpdateSelectedDevice. The constructor clears it at its end.
        /// Other code sets it around each programmatic change to that box. Only the two
        /// cbSelectDevice handlers consult it.
        /// </summary>
        private bool _ignore = true;

        /// <summary>
        /// Loads every field from the settings element. Text fields get fallbacks when blank: port
        /// 10009, swipe timeout 60 and signature timeout 99. It also sets which dependent controls
        /// are enabled and which panels are visible.
        /// </summary>
        public Mt30SControl(IEasyIntegrator easyIntegrator) {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();

            // Walks Devices, then Pinpads, then this device's own element. Both _pinpads and _elem
            // are kept for Save and for the selection handlers.
            var devices = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
            _pinpads = StaticMethods.GetElement(devices, "Pinpads");

            _elem = StaticMethods.GetElement(_pinpads, "MT30S");

            // XmlElement.GetAttribute returns an empty string for a missing attribute, so Equals
            // is never called on null here. A missing SelectedDevice leaves the box unchecked.
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);


            // Fills the port list from the serial ports found now. The stored port text is then
            // assigned to cbPort.Text, so it shows even if that port is not in the list.
            var ports = BRITETECSerialPort.GetPorts();
            foreach (var p in ports) {
                cbPort.Items.Add(p);
            }

            cbPort.Text = StaticMethods.GetField(_elem, Comport);
            tbSwipeTimeout.Text = StaticMethods.GetField(_elem, SwipeTimeout);
            tbIpAddress.Text = StaticMethods.GetField(_elem, Ip);
            var port = StaticMethods.GetField(_elem, TcpPort);
            // A blank or whitespace stored port shows as 10009. For example, an absent TCPPort
            // attribute yields 10009 in the box.
            tbIpPort.Text = string.IsNullOrWhiteSpace(port) ? DefaultTcpPort : port;
            var commType = StaticMethods.GetField(_elem, ComType);
            // Maps the stored CommType to a combo text. Blank gives TCP, SSL gives SSL, TCP gives
            // TCP, and any other value, including COM, gives COM.
            cbCommType.Text = string.IsNullOrWhiteSpace(commType)
                ? TCP
                : commType.Equals(SSL)
                    ? SSL
                    : commType.Equals(TCP)
                        ? TCP
                        : COM;
            // A serial connection needs the baud rate panel, while network connections need the
            // port and IP panel. One of the two is shown and the other collapsed.
            if (commType.Equals(COM)) {
                BaudRateStackPanel.Visibility = Visibility.Visible;
                PortIPStackPanel.Visibility = Visibility.Collapsed;
            }
            else {
                BaudRateStackPanel.Visibility = Visibility.Collapsed;
                PortIPStackPanel.Visibility = Visibility.Visible;
            }
            // Manual entry defaults to allowed. DefaultToManual is loaded only when manual entry
            // is allowed; otherwise it is forced off and disabled, so Save will store False for
            // it.
            cbAllowManualEntry.IsChecked = StaticMethods.GetBoolField(_elem, ManualEntryAllowed, true);
            if (cbAllowManualEntry.IsChecked == true)
            {
                cbDefaultToManual.IsEnabled = true;
                cbDefaultToManual.IsChecked = StaticMethods.GetBoolField(_elem, DefaultToManual, false);
            }
            else
            {
                cbDefaultToManual.IsChecked = false;
                cbDefaultToManual.IsEnabled = false;
            }
            cbDisableManualEntryOnDevice.IsChecked = StaticMethods.GetBoolField(_elem, DisableManualEntryOnDevice, true);
            // 60 is also the largest swipe timeout Save accepts, so a blank value loads as a value
            // that passes validation.
            if (string.IsNullOrWhiteSpace(tbSwipeTimeout.Text))
                tbSwipeTimeout.Text = "60";

            tbSignatureTimeout.Text = StaticMethods.GetField(_elem, SignatureTimeout);
            // 99 is the largest signature timeout Save accepts.
            if (string.IsNullOrWhiteSpace(tbSignatureTimeout.Text))
                tbSignatureTimeout.Text = "99";

            // Each call supplies its own default for a missing attribute. Signature request,
            // signature display, duplicate check, short token and logging default to true;
            // high-quality signature and skip-signature default to false.
            cbRequestSignature.IsChecked = StaticMethods.GetBoolField(_elem, RequestSignature, true);
            cbShowSignature.IsChecked = StaticMethods.GetBoolField(_elem, ShowSignature, true);
            cbDupCheckEnabled.IsChecked = StaticMethods.GetBoolField(_elem, EnableDupCheck, true);
            cbShortToken.IsChecked = StaticMethods.GetBoolField(_elem, ShortToken, true);
            cbHighQualitySgn.IsChecked = StaticMethods.GetBoolField(_elem, HighQualitySgn, false);
            cbSkipSignatureDefault.IsChecked = StaticMethods.GetBoolField(_elem, SkipSignatureDefault, false);
            cbLoggingEnabled.IsChecked = StaticMethods.GetBoolField(_elem, EnableLogging, true);


            // A true GetToken attribute overrides TokenMethod. For example, GetToken="True" with
            // TokenMethod="0" selects index 1. Without it, the stored index is used with 0 as the
            // fallback.
            var runToken = StaticMethods.GetBoolField(_elem, Gettoken);
            cbTokenMethod.SelectedIndex = runToken ? 1 : StaticMethods.GetIntField(_elem, TokenMethod, 0);
            cbDefaultToToken.IsChecked = StaticMethods.GetBoolField(_elem, Defaulttotoken);
            // DefaultToToken is editable only for token method index 1, the same rule
            // cbTokenMethod_SelectionChanged applies later.
            cbDefaultToToken.IsEnabled = cbTokenMethod.SelectedIndex == 1;

            // May be blank. Save stores 9600 in that case.
            cbBaudRate.Text = StaticMethods.GetField(_elem, BaudRate);



            // From here on, user clicks on cbSelectDevice reach UpdateSelectedDevice.
            _ignore = false;
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure. Each failure sends an
        /// alert, and the address and port checks also move focus to the field, before returning
        /// false. Only when every check passes are all attributes written and the device reloaded
        /// through SetDevice. Reboot, both upload paths, DownloadImage, Test, the swipe tests and
        /// the time action all call this first and abort on false.
        /// </summary>
        public bool Save() {
            // If this check fails, Save returns false without sending an alert of its own.
            if (!StaticMethods.PaxLogCheck()) return false;

            // Serial mode (index 2) needs a port name.
            if (cbCommType.SelectedIndex == 2 && string.IsNullOrWhiteSpace(cbPort.Text)) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "Please select a port."
                });
                cbPort.Focus();
                return false;
            }

            // Network modes (index 0 or 1) need an address. The TCP port check follows.
            if (cbCommType.SelectedIndex < 2 && string.IsNullOrWhiteSpace(tbIpAddress.Text)) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "Please specify an Ip Address."
                });
                tbIpAddress.Focus();
                return false;
            }

            if (cbCommType.SelectedIndex < 2 && string.IsNullOrWhiteSpace(tbIpPort.Text)) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "Please specify a TCP Port"
                });
                tbIpPort.Focus();
                return false;
            }

            // The text is checked with IsNumeric before int.Parse reads it.
            if (!StaticMethods.IsNumeric(tbSignatureTimeout.Text)) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "Please enter a valid number for Signature Timeout."
                });
                return false;
            }

            // Accepts 1 through 99 inclusive. For example, 0 and 100 are rejected and 99 passes.
            var signatureTimeout = int.Parse(tbSignatureTimeout.Text);
            if (signatureTimeout < 1) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "Signature timeout cannot be less than 1"
                });
                return false;
            }

            if (signatureTimeout > 99) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "Signature timeout cannot be more than 99"
                });
                return false;
            }

            if (!StaticMethods.IsNumeric(tbSwipeTimeout.Text)) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "Please enter a valid number for Swipe Timeout."
                });
                return false;
            }

            // Accepts 0 through 60 inclusive. A swipe timeout of 0 passes, unlike the signature
            // timeout.
            var swipeTimeout = int.Parse(tbSwipeTimeout.Text);
            if (swipeTimeout < 0) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "Swipe timeout cannot be less than 0"
                });
                return false;
            }

            if (swipeTimeout > 60) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "Swipe timeout cannot be more than 60"
                });
                return false;
            }

            // Stores the raw texts, not the parsed numbers. Boolean settings use
            // IsChecked.Value.ToString(), giving "True" or "False". IsChecked.Value throws
            // InvalidOperationException if a box is in the null (indeterminate) state.
            _elem.SetAttribute(Comport, cbPort.Text);
            _elem.SetAttribute(SwipeTimeout, tbSwipeTimeout.Text);
            _elem.SetAttribute(SignatureTimeout, tbSignatureTimeout.Text);
            _elem.SetAttribute(RequestSignature, cbRequestSignature.IsChecked.Value.ToString());
            _elem.SetAttribute(ShowSignature, cbShowSignature.IsChecked.Value.ToString());
            // A blank baud rate is stored as 9600, while the combo box keeps showing blank until
            // the panel is reloaded.
            _elem.SetAttribute(BaudRate, string.IsNullOrWhiteSpace(cbBaudRate.Text) ? "9600" : cbBaudRate.Text);
            // The combo text is stored, and the constructor maps it back through the SSL/TCP/COM
            // rule.
            _elem.SetAttribute(ComType, cbCommType.Text);
            _elem.SetAttribute(Ip, tbIpAddress.Text);
            _elem.SetAttribute(TcpPort, tbIpPort.Text);
            // SelectedIndex is -1 when nothing is chosen, and that case is stored as "0".
            _elem.SetAttribute(TokenMethod, cbTokenMethod.SelectedIndex != -1 ? cbTokenMethod.SelectedIndex.ToString() : "0");
            _elem.SetAttribute(Defaulttotoken, cbDefaultToToken.IsChecked.Value.ToString());
            _elem.SetAttribute(ManualEntryAllowed, cbAllowManualEntry.IsChecked.Value.ToString());
            _elem.SetAttribute(DisableManualEntryOnDevice, cbDisableManualEntryOnDevice.IsChecked.Value.ToString());
            // When the box is disabled the attribute is left untouched, keeping whatever value was
            // last stored.
            if (cbDupCheckEnabled.IsEnabled)
                _elem.SetAttribute(EnableDupCheck, cbDupCheckEnabled.IsChecked.Value.ToString());
            _elem.SetAttribute(EnableLogging, cbLoggingEnabled.IsChecked.Value.ToString());
            _elem.SetAttribute(SkipSignatureDefault, cbSkipSignatureDefault.IsChecked.Value.ToString());
            _elem.SetAttribute(DefaultToManual, cbDefaultToManual.IsChecked.Value.ToString());
            _elem.SetAttribute(ShortToken, cbShortToken.IsChecked.Value.ToString());
            _elem.SetAttribute(HighQualitySgn, cbHighQualitySgn.IsChecked.Value.ToString());

            // Reloads TheDevice so actions that follow use the port just saved.
            SetDevice();
            return true;
        }

        public void Dispose() {
            // The dispatcher belongs to the window hosting this panel, so it is left running.
        }

        /// <summary>
        /// Every IMt30SControl member from here through VerifyAccess is an explicit implementation
        /// that forwards to the member of the same name inherited from UserControl. Code holding
        /// only the interface therefore reads and changes the live control. None of these members
        /// adds behaviour of its own.
        /// </summary>
        bool IMt30SControl.HasContent
        {
            get
            {
                return this.HasContent;
            }
        }
        DataTemplate IMt30SControl.ContentTemplate
        {
            get
            {
                return this.ContentTemplate;
            }
            set
            {
                this.ContentTemplate = value;
            }
        }
        DataTemplateSelector IMt30SControl.ContentTemplateSelector
        {
            get
            {
                return this.ContentTemplateSelector;
            }
            set
            {
                this.ContentTemplateSelector = value;
            }
        }
        string IMt30SControl.ContentStringFormat
        {
            get
            {
                return this.ContentStringFormat;
            }
            set
            {
                this.ContentStringFormat = value;
            }
        }
        System.Windows.Media.Brush IMt30SControl.BorderBrush
        {
            get
            {
                return this.BorderBrush;
            }
            set
            {
                this.BorderBrush = value;
            }
        }
        Thickness IMt30SControl.BorderThickness
        {
            get
            {
                return this.BorderThickness;
            }
            set
            {
                this.BorderThickness = value;
            }
        }
        System.Windows.Media.Brush IMt30SControl.Background
        {
            get
            {
                return this.Background;
            }
            set
            {
                this.Background = value;
            }
        }
        System.Windows.Media.Brush IMt30SControl.Foreground
        {
            get
            {
                return this.Foreground;
            }
            set
            {
                this.Foreground = value;
            }
        }
        System.Windows.Media.FontFamily IMt30SControl.FontFamily
        {
            get
            {
                return this.FontFamily;
            }
            set
            {
                this.FontFamily = value;
            }
        }
        double IMt30SControl.FontSize
        {
            get
            {
                return this.FontSize;
            }
            set
            {
                this.FontSize = value;
            }
        }
        FontStretch IMt30SControl.FontStretch
        {
            get
            {
                return this.FontStretch;
            }
            set
            {
                this.FontStretch = value;
            }
        }
        FontStyle IMt30SControl.FontStyle
        {
            get
            {
                return this.FontStyle;
            }
            set
            {
                this.FontStyle = value;
            }
        }
        FontWeight IMt30SControl.FontWeight
        {
            get
            {
                return this.FontWeight;
            }
            set
            {
                this.FontWeight = value;
            }
        }
        HorizontalAlignment IMt30SControl.HorizontalContentAlignment
        {
            get
            {
                return this.HorizontalContentAlignment;
            }
            set
            {
                this.HorizontalContentAlignment = value;
            }
        }
        VerticalAlignment IMt30SControl.VerticalContentAlignment
        {
            get
            {
                return this.VerticalContentAlignment;
            }
            set
            {
                this.VerticalContentAlignment = value;
            }
        }
        int IMt30SControl.TabIndex
        {
            get
            {
                return this.TabIndex;
            }
            set
            {
                this.TabIndex = value;
            }
        }
        bool IMt30SControl.IsTabStop
        {
            get
            {
                return this.IsTabStop;
            }
            set
            {
                this.IsTabStop = value;
            }
        }
        Thickness IMt30SControl.Padding
        {
            get
            {
                return this.Padding;
            }
            set
            {
                this.Padding = value;
            }
        }
        System.Windows.Controls.ControlTemplate IMt30SControl.Template
        {
            get
            {
                return this.Template;
            }
            set
            {
                this.Template = value;
            }
        }
        System.Windows.Style IMt30SControl.Style
        {
            get
            {
                return this.Style;
            }
            set
            {
                this.Style = value;
            }
        }
        bool IMt30SControl.OverridesDefaultStyle
        {
            get
            {
                return this.OverridesDefaultStyle;
            }
            set
            {
                this.OverridesDefaultStyle = value;
            }
        }
        bool IMt30SControl.UseLayoutRounding
        {
            get
            {
                return this.UseLayoutRounding;
            }
            set
            {
                this.UseLayoutRounding = value;
            }
        }
        TriggerCollection IMt30SControl.Triggers
        {
            get
            {
                return this.Triggers;
            }
        }
        DependencyObject IMt30SControl.TemplatedParent
        {
            get
            {
                return this.TemplatedParent;
            }
        }
        ResourceDictionary IMt30SControl.Resources
        {
            get
            {
                return this.Resources;
            }
            set
            {
                this.Resources = value;
            }
        }
        object IMt30SControl.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }
        System.Windows.Data.BindingGroup IMt30SControl.BindingGroup
        {
            get
            {
                return this.BindingGroup;
            }
            set
            {
                this.BindingGroup = value;
            }
        }
        System.Windows.Markup.XmlLanguage IMt30SControl.Language
        {
            get
            {
                return this.Language;
            }
            set
            {
                this.Language = value;
            }
        }
        object IMt30SControl.Tag
        {
            get
            {
                return this.Tag;
            }
            set
            {
                this.Tag = value;
            }
        }
        System.Windows.Input.InputScope IMt30SControl.InputScope
        {
            get
            {
                return this.InputScope;
            }
            set
            {
                this.InputScope = value;
            }
        }
        double IMt30SControl.ActualWidth
        {
            get
            {
                return this.ActualWidth;
            }
        }
        double IMt30SControl.ActualHeight
        {
            get
            {
                return this.ActualHeight;
            }
        }
        System.Windows.Media.Transform IMt30SControl.LayoutTransform
        {
            get
            {
                return this.LayoutTransform;
            }
            set
            {
                this.LayoutTransform = value;
            }
        }
        double IMt30SControl.MinWidth
        {
            get
            {
                return this.MinWidth;
            }
            set
            {
                this.MinWidth = value;
            }
        }
        double IMt30SControl.MaxWidth
        {
            get
            {
                return this.MaxWidth;
            }
            set
            {
                this.MaxWidth = value;
            }
        }
        double IMt30SControl.MinHeight
        {
            get
            {
                return this.MinHeight;
            }
            set
            {
                this.MinHeight = value;
            }
        }
        double IMt30SControl.MaxHeight
        {
            get
            {
                return this.MaxHeight;
            }
            set
            {
                this.MaxHeight = value;
            }
        }
        FlowDirection IMt30SControl.FlowDirection
        {
            get
            {
                return this.FlowDirection;
            }
            set
            {
                this.FlowDirection = value;
            }
        }
        Thickness IMt30SControl.Margin
        {
            get
            {
                return this.Margin;
            }
            set
            {
                this.Margin = value;
            }
        }
        HorizontalAlignment IMt30SControl.HorizontalAlignment
        {
            get
            {
                return this.HorizontalAlignment;
            }
            set
            {
                this.HorizontalAlignment = value;
            }
        }
        VerticalAlignment IMt30SControl.VerticalAlignment
        {
            get
            {
                return this.VerticalAlignment;
            }
            set
            {
                this.VerticalAlignment = value;
            }
        }
        System.Windows.Style IMt30SControl.FocusVisualStyle
        {
            get
            {
                return this.FocusVisualStyle;
            }
            set
            {
                this.FocusVisualStyle = value;
            }
        }
        System.Windows.Input.Cursor IMt30SControl.Cursor
        {
            get
            {
                return this.Cursor;
            }
            set
            {
                this.Cursor = value;
            }
        }
        bool IMt30SControl.ForceCursor
        {
            get
            {
                return this.ForceCursor;
            }
            set
            {
                this.ForceCursor = value;
            }
        }
        bool IMt30SControl.IsInitialized
        {
            get
            {
                return this.IsInitialized;
            }
        }
        bool IMt30SControl.IsLoaded
        {
            get
            {
                return this.IsLoaded;
            }
        }
        object IMt30SControl.ToolTip
        {
            get
            {
                return this.ToolTip;
            }
            set
            {
                this.ToolTip = value;
            }
        }
        System.Windows.Controls.ContextMenu IMt30SControl.ContextMenu
        {
            get
            {
                return this.ContextMenu;
            }
            set
            {
                this.ContextMenu = value;
            }
        }
        DependencyObject IMt30SControl.Parent
        {
            get
            {
                return this.Parent;
            }
        }
        System.Windows.Input.InputBindingCollection IMt30SControl.InputBindings
        {
            get
            {
                return this.InputBindings;
            }
        }
        System.Windows.Input.CommandBindingCollection IMt30SControl.CommandBindings
        {
            get
            {
                return this.CommandBindings;
            }
        }
        bool IMt30SControl.AllowDrop
        {
            get
            {
                return this.AllowDrop;
            }
            set
            {
                this.AllowDrop = value;
            }
        }
        Size IMt30SControl.DesiredSize
        {
            get
            {
                return this.DesiredSize;
            }
        }
        bool IMt30SControl.IsMeasureValid
        {
            get
            {
                return this.IsMeasureValid;
            }
        }
        bool IMt30SControl.IsArrangeValid
        {
            get
            {
                return this.IsArrangeValid;
            }
        }
        Size IMt30SControl.RenderSize
        {
            get
            {
                return this.RenderSize;
            }
            set
            {
                this.RenderSize = value;
            }
        }
        System.Windows.Media.Transform IMt30SControl.RenderTransform
        {
            get
            {
                return this.RenderTransform;
            }
            set
            {
                this.RenderTransform = value;
            }
        }
        Point IMt30SControl.RenderTransformOrigin
        {
            get
            {
                return this.RenderTransformOrigin;
            }
            set
            {
                this.RenderTransformOrigin = value;
            }
        }
        bool IMt30SControl.IsMouseCaptureWithin
        {
            get
            {
                return this.IsMouseCaptureWithin;
            }
        }
        bool IMt30SControl.IsStylusCaptureWithin
        {
            get
            {
                return this.IsStylusCaptureWithin;
            }
        }
        bool IMt30SControl.IsInputMethodEnabled
        {
            get
            {
                return this.IsInputMethodEnabled;
            }
        }
        double IMt30SControl.Opacity
        {
            get
            {
                return this.Opacity;
            }
            set
            {
                this.Opacity = value;
            }
        }
        System.Windows.Media.Brush IMt30SControl.OpacityMask
        {
            get
            {
                return this.OpacityMask;
            }
            set
            {
                this.OpacityMask = value;
            }
        }
        System.Windows.Media.Effects.BitmapEffect IMt30SControl.BitmapEffect
        {
            get
            {
                return this.BitmapEffect;
            }
            set
            {
                this.BitmapEffect = value;
            }
        }
        System.Windows.Media.Effects.Effect IMt30SControl.Effect
        {
            get
            {
                return this.Effect;
            }
            set
            {
                this.Effect = value;
            }
        }
        System.Windows.Media.Effects.BitmapEffectInput IMt30SControl.BitmapEffectInput
        {
            get
            {
                return this.BitmapEffectInput;
            }
            set
            {
                this.BitmapEffectInput = value;
            }
        }
        System.Windows.Media.CacheMode IMt30SControl.CacheMode
        {
            get
            {
                return this.CacheMode;
            }
            set
            {
                this.CacheMode = value;
            }
        }
        string IMt30SControl.Uid
        {
            get
            {
                return this.Uid;
            }
            set
            {
                this.Uid = value;
            }
        }
        Visibility IMt30SControl.Visibility
        {
            get
            {
                return this.Visibility;
            }
            set
            {
                this.Visibility = value;
            }
        }
        bool IMt30SControl.ClipToBounds
        {
            get
            {
                return this.ClipToBounds;
            }
            set
            {
                this.ClipToBounds = value;
            }
        }
        System.Windows.Media.Geometry IMt30SControl.Clip
        {
            get
            {
                return this.Clip;
            }
            set
            {
                this.Clip = value;
            }
        }
        bool IMt30SControl.SnapsToDevicePixels
        {
            get
            {
                return this.SnapsToDevicePixels;
            }
            set
            {
                this.SnapsToDevicePixels = value;
            }
        }
        bool IMt30SControl.IsFocused
        {
            get
            {
                return this.IsFocused;
            }
        }
        /// <summary>
        /// The interface exposes IsEnabled as a setter method only, so this forwards the value to
        /// the control's IsEnabled property; there is no matching getter here.
        /// </summary>
        void IMt30SControl.set_IsEnabled(bool value)
        {
            this.IsEnabled = value;
        }
        bool IMt30SControl.IsHitTestVisible
        {
            get
            {
                return this.IsHitTestVisible;
            }
            set
            {
                this.IsHitTestVisible = value;
            }
        }
        bool IMt30SControl.IsVisible
        {
            get
            {
                return this.IsVisible;
            }
        }
        int IMt30SControl.PersistId
        {
            get
            {
                return this.PersistId;
            }
        }
        bool IMt30SControl.IsManipulationEnabled
        {
            get
            {
                return this.IsManipulationEnabled;
            }
            set
            {
                this.IsManipulationEnabled = value;
            }
        }
        bool IMt30SControl.AreAnyTouchesOver
        {
            get
            {
                return this.AreAnyTouchesOver;
            }
        }
        bool IMt30SControl.AreAnyTouchesDirectlyOver
        {
            get
            {
                return this.AreAnyTouchesDirectlyOver;
            }
        }
        bool IMt30SControl.AreAnyTouchesCapturedWithin
        {
            get
            {
                return this.AreAnyTouchesCapturedWithin;
            }
        }
        bool IMt30SControl.AreAnyTouchesCaptured
        {
            get
            {
                return this.AreAnyTouchesCaptured;
            }
        }
        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> IMt30SControl.TouchesCaptured
        {
            get
            {
                return this.TouchesCaptured;
            }
        }
        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> IMt30SControl.TouchesCapturedWithin
        {
            get
            {
                return this.TouchesCapturedWithin;
            }
        }
        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> IMt30SControl.TouchesOver
        {
            get
            {
                return this.TouchesOver;
            }
        }
        System.Collections.Generic.IEnumerable<System.Windows.Input.TouchDevice> IMt30SControl.TouchesDirectlyOver
        {
            get
            {
                return this.TouchesDirectlyOver;
            }
        }
        System.Windows.DependencyObjectType IMt30SControl.DependencyObjectType
        {
            get
            {
                return this.DependencyObjectType;
            }
        }
        bool IMt30SControl.IsSealed
        {
            get
            {
                return this.IsSealed;
            }
        }
        /// <summary>
        /// Returns the control's own dispatcher. The worker threads in this class post UI updates
        /// through it.
        /// </summary>
        System.Windows.Threading.Dispatcher IMt30SControl.Dispatcher
        {
            get
            {
                return this.Dispatcher;
            }
        }
        /// <summary>
        /// Events forward add and remove to the control's own event. A handler is detached only
        /// when remove receives the same delegate that add received.
        /// </summary>
        event System.Windows.Input.MouseButtonEventHandler IMt30SControl.PreviewMouseDoubleClick
        {
            add
            {
                this.PreviewMouseDoubleClick += value;
            }
            remove
            {
                this.PreviewMouseDoubleClick -= value;
            }
        }
        event System.Windows.Input.MouseButtonEventHandler IMt30SControl.MouseDoubleClick
        {
            add
            {
                this.MouseDoubleClick += value;
            }
            remove
            {
                this.MouseDoubleClick -= value;
            }
        }
        bool IMt30SControl.ShouldSerializeStyle()
        {
            return this.ShouldSerializeStyle();
        }
        bool IMt30SControl.ApplyTemplate()
        {
            return this.ApplyTemplate();
        }
        void IMt30SControl.BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard)
        {
            this.BeginStoryboard(storyboard);
        }
        void IMt30SControl.BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard, System.Windows.Media.Animation.HandoffBehavior handoffBehavior)
        {
            this.BeginStoryboard(storyboard, handoffBehavior);
        }
        void IMt30SControl.BeginStoryboard(System.Windows.Media.Animation.Storyboard storyboard, System.Windows.Media.Animation.HandoffBehavior handoffBehavior, bool isControllable)
        {
            this.BeginStoryboard(storyboard, handoffBehavior, isControllable);
        }
        bool IMt30SControl.ShouldSerializeTriggers()
        {
            return this.ShouldSerializeTriggers();
        }
        bool IMt30SControl.ShouldSerializeResources()
        {
            return this.ShouldSerializeResources();
        }
        object IMt30SControl.FindResource(object resourceKey)
        {
            return this.FindResource(resourceKey);
        }
        object IMt30SControl.TryFindResource(object resourceKey)
        {
            return this.TryFindResource(resourceKey);
        }
        void IMt30SControl.SetResourceReference(System.Windows.DependencyProperty dp, object name)
        {
            this.SetResourceReference(dp, name);
        }
        System.Windows.Data.BindingExpression IMt30SControl.GetBindingExpression(System.Windows.DependencyProperty dp)
        {
            return this.GetBindingExpression(dp);
        }
        System.Windows.Data.BindingExpressionBase IMt30SControl.SetBinding(System.Windows.DependencyProperty dp, System.Windows.Data.BindingBase binding)
        {
            return this.SetBinding(dp, binding);
        }
        System.Windows.Data.BindingExpression IMt30SControl.SetBinding(System.Windows.DependencyProperty dp, string path)
        {
            return this.SetBinding(dp, path);
        }
        void IMt30SControl.BringIntoView()
        {
            this.BringIntoView();
        }
        void IMt30SControl.BringIntoView(Rect targetRectangle)
        {
            this.BringIntoView(targetRectangle);
        }
        void IMt30SControl.RegisterName(string name, object scopedElement)
        {
            this.RegisterName(name, scopedElement);
        }
        void IMt30SControl.UnregisterName(string name)
        {
            this.UnregisterName(name);
        }
        object IMt30SControl.FindName(string name)
        {
            return this.FindName(name);
        }
        void IMt30SControl.UpdateDefaultStyle()
        {
            this.UpdateDefaultStyle();
        }
        event EventHandler<System.Windows.Data.DataTransferEventArgs> IMt30SControl.TargetUpdated
        {
            add
            {
                this.TargetUpdated += value;
            }
            remove
            {
                this.TargetUpdated -= value;
            }
        }
        event EventHandler<System.Windows.Data.DataTransferEventArgs> IMt30SControl.SourceUpdated
        {
            add
            {
                this.SourceUpdated += value;
            }
            remove
            {
                this.SourceUpdated -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.DataContextChanged
        {
            add
            {
                this.DataContextChanged += value;
            }
            remove
            {
                this.DataContextChanged -= value;
            }
        }
        event System.Windows.RequestBringIntoViewEventHandler IMt30SControl.RequestBringIntoView
        {
            add
            {
                this.RequestBringIntoView += value;
            }
            remove
            {
                this.RequestBringIntoView -= value;
            }
        }
        event System.Windows.SizeChangedEventHandler IMt30SControl.SizeChanged
        {
            add
            {
                this.SizeChanged += value;
            }
            remove
            {
                this.SizeChanged -= value;
            }
        }
        event System.EventHandler IMt30SControl.Initialized
        {
            add
            {
                this.Initialized += value;
            }
            remove
            {
                this.Initialized -= value;
            }
        }
        event System.Windows.RoutedEventHandler IMt30SControl.Loaded
        {
            add
            {
                this.Loaded += value;
            }
            remove
            {
                this.Loaded -= value;
            }
        }
        event System.Windows.RoutedEventHandler IMt30SControl.Unloaded
        {
            add
            {
                this.Unloaded += value;
            }
            remove
            {
                this.Unloaded -= value;
            }
        }
        event System.Windows.Controls.ToolTipEventHandler IMt30SControl.ToolTipOpening
        {
            add
            {
                this.ToolTipOpening += value;
            }
            remove
            {
                this.ToolTipOpening -= value;
            }
        }
        event System.Windows.Controls.ToolTipEventHandler IMt30SControl.ToolTipClosing
        {
            add
            {
                this.ToolTipClosing += value;
            }
            remove
            {
                this.ToolTipClosing -= value;
            }
        }
        event System.Windows.Controls.ContextMenuEventHandler IMt30SControl.ContextMenuOpening
        {
            add
            {
                this.ContextMenuOpening += value;
            }
            remove
            {
                this.ContextMenuOpening -= value;
            }
        }
        event System.Windows.Controls.ContextMenuEventHandler IMt30SControl.ContextMenuClosing
        {
            add
            {
                this.ContextMenuClosing += value;
            }
            remove
            {
                this.ContextMenuClosing -= value;
            }
        }
        bool IMt30SControl.ShouldSerializeInputBindings()
        {
            return this.ShouldSerializeInputBindings();
        }
        bool IMt30SControl.ShouldSerializeCommandBindings()
        {
            return this.ShouldSerializeCommandBindings();
        }
        void IMt30SControl.AddHandler(System.Windows.RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            this.AddHandler(routedEvent, handler, handledEventsToo);
        }
        void IMt30SControl.AddToEventRoute(System.Windows.EventRoute route, System.Windows.RoutedEventArgs e)
        {
            this.AddToEventRoute(route, e);
        }
        void IMt30SControl.InvalidateMeasure()
        {
            this.InvalidateMeasure();
        }
        void IMt30SControl.InvalidateArrange()
        {
            this.InvalidateArrange();
        }
        void IMt30SControl.InvalidateVisual()
        {
            this.InvalidateVisual();
        }
        void IMt30SControl.Measure(Size availableSize)
        {
            this.Measure(availableSize);
        }
        void IMt30SControl.Arrange(Rect finalRect)
        {
            this.Arrange(finalRect);
        }
        void IMt30SControl.UpdateLayout()
        {
            this.UpdateLayout();
        }
        Point IMt30SControl.TranslatePoint(Point point, System.Windows.UIElement relativeTo)
        {
            return this.TranslatePoint(point, relativeTo);
        }
        System.Windows.IInputElement IMt30SControl.InputHitTest(Point point)
        {
            return this.InputHitTest(point);
        }
        bool IMt30SControl.CaptureTouch(System.Windows.Input.TouchDevice touchDevice)
        {
            return this.CaptureTouch(touchDevice);
        }
        bool IMt30SControl.ReleaseTouchCapture(System.Windows.Input.TouchDevice touchDevice)
        {
            return this.ReleaseTouchCapture(touchDevice);
        }
        void IMt30SControl.ReleaseAllTouchCaptures()
        {
            this.ReleaseAllTouchCaptures();
        }
        event System.Windows.Input.MouseButtonEventHandler IMt30SControl.PreviewMouseDown
        {
            add
            {
                this.PreviewMouseDown += value;
            }
            remove
            {
                this.PreviewMouseDown -= value;
            }
        }
        event System.Windows.Input.MouseButtonEventHandler IMt30SControl.MouseDown
        {
            add
            {
                this.MouseDown += value;
            }
            remove
            {
                this.MouseDown -= value;
            }
        }
        event System.Windows.Input.MouseButtonEventHandler IMt30SControl.PreviewMouseUp
        {
            add
            {
                this.PreviewMouseUp += value;
            }
            remove
            {
                this.PreviewMouseUp -= value;
            }
        }
        event System.Windows.Input.MouseButtonEventHandler IMt30SControl.MouseUp
        {
            add
            {
                this.MouseUp += value;
            }
            remove
            {
                this.MouseUp -= value;
            }
        }
        event System.Windows.Input.QueryCursorEventHandler IMt30SControl.QueryCursor
        {
            add
            {
                this.QueryCursor += value;
            }
            remove
            {
                this.QueryCursor -= value;
            }
        }
        event System.Windows.QueryContinueDragEventHandler IMt30SControl.PreviewQueryContinueDrag
        {
            add
            {
                this.PreviewQueryContinueDrag += value;
            }
            remove
            {
                this.PreviewQueryContinueDrag -= value;
            }
        }
        event System.Windows.QueryContinueDragEventHandler IMt30SControl.QueryContinueDrag
        {
            add
            {
                this.QueryContinueDrag += value;
            }
            remove
            {
                this.QueryContinueDrag -= value;
            }
        }
        event System.Windows.GiveFeedbackEventHandler IMt30SControl.PreviewGiveFeedback
        {
            add
            {
                this.PreviewGiveFeedback += value;
            }
            remove
            {
                this.PreviewGiveFeedback -= value;
            }
        }
        event System.Windows.GiveFeedbackEventHandler IMt30SControl.GiveFeedback
        {
            add
            {
                this.GiveFeedback += value;
            }
            remove
            {
                this.GiveFeedback -= value;
            }
        }
        event System.Windows.DragEventHandler IMt30SControl.PreviewDragEnter
        {
            add
            {
                this.PreviewDragEnter += value;
            }
            remove
            {
                this.PreviewDragEnter -= value;
            }
        }
        event System.Windows.DragEventHandler IMt30SControl.DragEnter
        {
            add
            {
                this.DragEnter += value;
            }
            remove
            {
                this.DragEnter -= value;
            }
        }
        event System.Windows.DragEventHandler IMt30SControl.PreviewDragOver
        {
            add
            {
                this.PreviewDragOver += value;
            }
            remove
            {
                this.PreviewDragOver -= value;
            }
        }
        event System.Windows.DragEventHandler IMt30SControl.DragOver
        {
            add
            {
                this.DragOver += value;
            }
            remove
            {
                this.DragOver -= value;
            }
        }
        event System.Windows.DragEventHandler IMt30SControl.PreviewDragLeave
        {
            add
            {
                this.PreviewDragLeave += value;
            }
            remove
            {
                this.PreviewDragLeave -= value;
            }
        }
        event System.Windows.DragEventHandler IMt30SControl.DragLeave
        {
            add
            {
                this.DragLeave += value;
            }
            remove
            {
                this.DragLeave -= value;
            }
        }
        event System.Windows.DragEventHandler IMt30SControl.PreviewDrop
        {
            add
            {
                this.PreviewDrop += value;
            }
            remove
            {
                this.PreviewDrop -= value;
            }
        }
        event System.Windows.DragEventHandler IMt30SControl.Drop
        {
            add
            {
                this.Drop += value;
            }
            remove
            {
                this.Drop -= value;
            }
        }
        event EventHandler<System.Windows.Input.TouchEventArgs> IMt30SControl.PreviewTouchDown
        {
            add
            {
                this.PreviewTouchDown += value;
            }
            remove
            {
                this.PreviewTouchDown -= value;
            }
        }
        event EventHandler<System.Windows.Input.TouchEventArgs> IMt30SControl.TouchDown
        {
            add
            {
                this.TouchDown += value;
            }
            remove
            {
                this.TouchDown -= value;
            }
        }
        event EventHandler<System.Windows.Input.TouchEventArgs> IMt30SControl.PreviewTouchMove
        {
            add
            {
                this.PreviewTouchMove += value;
            }
            remove
            {
                this.PreviewTouchMove -= value;
            }
        }
        event EventHandler<System.Windows.Input.TouchEventArgs> IMt30SControl.TouchMove
        {
            add
            {
                this.TouchMove += value;
            }
            remove
            {
                this.TouchMove -= value;
            }
        }
        event EventHandler<System.Windows.Input.TouchEventArgs> IMt30SControl.PreviewTouchUp
        {
            add
            {
                this.PreviewTouchUp += value;
            }
            remove
            {
                this.PreviewTouchUp -= value;
            }
        }
        event EventHandler<System.Windows.Input.TouchEventArgs> IMt30SControl.TouchUp
        {
            add
            {
                this.TouchUp += value;
            }
            remove
            {
                this.TouchUp -= value;
            }
        }
        event EventHandler<System.Windows.Input.TouchEventArgs> IMt30SControl.GotTouchCapture
        {
            add
            {
                this.GotTouchCapture += value;
            }
            remove
            {
                this.GotTouchCapture -= value;
            }
        }
        event EventHandler<System.Windows.Input.TouchEventArgs> IMt30SControl.LostTouchCapture
        {
            add
            {
                this.LostTouchCapture += value;
            }
            remove
            {
                this.LostTouchCapture -= value;
            }
        }
        event EventHandler<System.Windows.Input.TouchEventArgs> IMt30SControl.TouchEnter
        {
            add
            {
                this.TouchEnter += value;
            }
            remove
            {
                this.TouchEnter -= value;
            }
        }
        event EventHandler<System.Windows.Input.TouchEventArgs> IMt30SControl.TouchLeave
        {
            add
            {
                this.TouchLeave += value;
            }
            remove
            {
                this.TouchLeave -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsMouseDirectlyOverChanged
        {
            add
            {
                this.IsMouseDirectlyOverChanged += value;
            }
            remove
            {
                this.IsMouseDirectlyOverChanged -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsKeyboardFocusWithinChanged
        {
            add
            {
                this.IsKeyboardFocusWithinChanged += value;
            }
            remove
            {
                this.IsKeyboardFocusWithinChanged -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsMouseCapturedChanged
        {
            add
            {
                this.IsMouseCapturedChanged += value;
            }
            remove
            {
                this.IsMouseCapturedChanged -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsMouseCaptureWithinChanged
        {
            add
            {
                this.IsMouseCaptureWithinChanged += value;
            }
            remove
            {
                this.IsMouseCaptureWithinChanged -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsStylusDirectlyOverChanged
        {
            add
            {
                this.IsStylusDirectlyOverChanged += value;
            }
            remove
            {
                this.IsStylusDirectlyOverChanged -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsStylusCapturedChanged
        {
            add
            {
                this.IsStylusCapturedChanged += value;
            }
            remove
            {
                this.IsStylusCapturedChanged -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsStylusCaptureWithinChanged
        {
            add
            {
                this.IsStylusCaptureWithinChanged += value;
            }
            remove
            {
                this.IsStylusCaptureWithinChanged -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsKeyboardFocusedChanged
        {
            add
            {
                this.IsKeyboardFocusedChanged += value;
            }
            remove
            {
                this.IsKeyboardFocusedChanged -= value;
            }
        }
        event System.EventHandler IMt30SControl.LayoutUpdated
        {
            add
            {
                this.LayoutUpdated += value;
            }
            remove
            {
                this.LayoutUpdated -= value;
            }
        }
        event System.Windows.RoutedEventHandler IMt30SControl.GotFocus
        {
            add
            {
                this.GotFocus += value;
            }
            remove
            {
                this.GotFocus -= value;
            }
        }
        event System.Windows.RoutedEventHandler IMt30SControl.LostFocus
        {
            add
            {
                this.LostFocus += value;
            }
            remove
            {
                this.LostFocus -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsEnabledChanged
        {
            add
            {
                this.IsEnabledChanged += value;
            }
            remove
            {
                this.IsEnabledChanged -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsHitTestVisibleChanged
        {
            add
            {
                this.IsHitTestVisibleChanged += value;
            }
            remove
            {
                this.IsHitTestVisibleChanged -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.IsVisibleChanged
        {
            add
            {
                this.IsVisibleChanged += value;
            }
            remove
            {
                this.IsVisibleChanged -= value;
            }
        }
        event System.Windows.DependencyPropertyChangedEventHandler IMt30SControl.FocusableChanged
        {
            add
            {
                this.FocusableChanged += value;
            }
            remove
            {
                this.FocusableChanged -= value;
            }
        }
        event System.EventHandler<System.Windows.Input.ManipulationStartingEventArgs> IMt30SControl.ManipulationStarting
        {
            add
            {
                this.ManipulationStarting += value;
            }
            remove
            {
                this.ManipulationStarting -= value;
            }
        }
        event System.EventHandler<System.Windows.Input.ManipulationStartedEventArgs> IMt30SControl.ManipulationStarted
        {
            add
            {
                this.ManipulationStarted += value;
            }
            remove
            {
                this.ManipulationStarted -= value;
            }
        }
        event System.EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> IMt30SControl.ManipulationDelta
        {
            add
            {
                this.ManipulationDelta += value;
            }
            remove
            {
                this.ManipulationDelta -= value;
            }
        }
        event System.EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> IMt30SControl.ManipulationInertiaStarting
        {
            add
            {
                this.ManipulationInertiaStarting += value;
            }
            remove
            {
                this.ManipulationInertiaStarting -= value;
            }
        }
        event System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> IMt30SControl.ManipulationBoundaryFeedback
        {
            add
            {
                this.ManipulationBoundaryFeedback += value;
            }
            remove
            {
                this.ManipulationBoundaryFeedback -= value;
            }
        }
        event System.EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> IMt30SControl.ManipulationCompleted
        {
            add
            {
                this.ManipulationCompleted += value;
            }
            remove
            {
                this.ManipulationCompleted -= value;
            }
        }
        bool IMt30SControl.IsAncestorOf(System.Windows.DependencyObject descendant)
        {
            return this.IsAncestorOf(descendant);
        }
        bool IMt30SControl.IsDescendantOf(System.Windows.DependencyObject ancestor)
        {
            return this.IsDescendantOf(ancestor);
        }
        DependencyObject IMt30SControl.FindCommonVisualAncestor(System.Windows.DependencyObject otherVisual)
        {
            return this.FindCommonVisualAncestor(otherVisual);
        }
        System.Windows.Media.GeneralTransform IMt30SControl.TransformToAncestor(System.Windows.Media.Visual ancestor)
        {
            return this.TransformToAncestor(ancestor);
        }
        System.Windows.Media.Media3D.GeneralTransform2DTo3D IMt30SControl.TransformToAncestor(System.Windows.Media.Media3D.Visual3D ancestor)
        {
            return this.TransformToAncestor(ancestor);
        }
        System.Windows.Media.GeneralTransform IMt30SControl.TransformToDescendant(System.Windows.Media.Visual descendant)
        {
            return this.TransformToDescendant(descendant);
        }
        System.Windows.Media.GeneralTransform IMt30SControl.TransformToVisual(System.Windows.Media.Visual visual)
        {
            return this.TransformToVisual(visual);
        }
        Point IMt30SControl.PointToScreen(Point point)
        {
            return this.PointToScreen(point);
        }
        Point IMt30SControl.PointFromScreen(Point point)
        {
            return this.PointFromScreen(point);
        }
        /// <summary>
        /// The dependency-property members read and write the control's own property store, so
        /// values set through the interface are the ones the layout and bindings see.
        /// </summary>
        object IMt30SControl.GetValue(System.Windows.DependencyProperty dp)
        {
            return this.GetValue(dp);
        }
        void IMt30SControl.SetValue(System.Windows.DependencyProperty dp, object value)
        {
            this.SetValue(dp, value);
        }
        void IMt30SControl.SetCurrentValue(System.Windows.DependencyProperty dp, object value)
        {
            this.SetCurrentValue(dp, value);
        }
        void IMt30SControl.SetValue(System.Windows.DependencyPropertyKey key, object value)
        {
            this.SetValue(key, value);
        }
        void IMt30SControl.ClearValue(System.Windows.DependencyProperty dp)
        {
            this.ClearValue(dp);
        }
        void IMt30SControl.ClearValue(System.Windows.DependencyPropertyKey key)
        {
            this.ClearValue(key);
        }
        void IMt30SControl.CoerceValue(System.Windows.DependencyProperty dp)
        {
            this.CoerceValue(dp);
        }
        void IMt30SControl.InvalidateProperty(System.Windows.DependencyProperty dp)
        {
            this.InvalidateProperty(dp);
        }
        object IMt30SControl.ReadLocalValue(System.Windows.DependencyProperty dp)
        {
            return this.ReadLocalValue(dp);
        }
        System.Windows.LocalValueEnumerator IMt30SControl.GetLocalValueEnumerator()
        {
            return this.GetLocalValueEnumerator();
        }
        bool IMt30SControl.CheckAccess()
        {
            return this.CheckAccess();
        }
        void IMt30SControl.VerifyAccess()
        {
            this.VerifyAccess();
        }
        /// <summary>
        /// Selecting the device needs a ComputerId. Without one, the box is unchecked again under
        /// _ignore, so the Unchecked handler does not run and clear SelectedDevice, which may
        /// belong to another device.
        /// </summary>
        private void cbSelectDevice_Checked(object sender, System.Windows.RoutedEventArgs e) {
            if (_ignore) return;
            if (string.IsNullOrWhiteSpace(_easyIntegrator.ConfigFields.ComputerId)) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "Cannot activate device without a valid LID and CID."
                });
                _ignore = true;
                cbSelectDevice.IsChecked = false;
                _ignore = false;
            }
            else UpdateSelectedDevice(DeviceName);
        }

        /// <summary>
        /// Unchecking clears SelectedDevice to an empty string, subject to the same checks as
        /// selecting.
        /// </summary>
        private void cbSelectDevice_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            if (_ignore) return;
            UpdateSelectedDevice(string.Empty);
        }

        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local")]
        private void UpdateSelectedDevice(string value) {
            if (!StaticMethods.PaxLogCheck()) {
                _ignore = true;
                // Negating a bool? turns true into false and false into true; null stays null.
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked;
                _ignore = false;
                return;
            }

            if (!SecurityHelper.CheckSecurity(_easyIntegrator)) {
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked;
                _ignore = false;
                return;
            }

            // Writing this attribute replaces whichever device was selected before, since all
            // terminal panels share _pinpads.
            _pinpads.SetAttribute("SelectedDevice", value);
            MessageBus.Send(new DeviceSelected());
        }

        /// <summary>
        /// Re-reads SelectedDevice from the XML and sets the box to match. _ignore is set while
        /// doing so, so the change is not treated as a user selection.
        /// </summary>
        public void UpdateSelectedDeviceState() {
            _ignore = true;
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
            _ignore = false;
        }

        /// <summary>
        /// Saves (which already reloads the device), loads a fresh device again, asks it to reboot
        /// and reports the outcome as an alert. An exception is only logged at Info level, so the
        /// user sees no alert in that case.
        /// </summary>
        private void Reboot() {
            if (!Save()) return;

            try {
                SetDevice();

                MessageBus.Send(new ShowAlertMessage {
                    Message = _easyIntegrator.TheDevice.Reboot() ? "Success" : "Unable to Reboot device"
                });

            }
            catch (System.Exception ex) {
                _easyIntegrator.Log.log("Exception in Mt30SControl.btnReboot_click - " + ex.Message,
                    Verbosity.Info);
            }
        }

        /// <summary>
        /// Saves, reloads the device and checks the connection before asking for a file. The file
        /// filter depends on the current device subtype. The chosen path is passed to the worker
        /// overload with deleteFirst set to true.
        /// </summary>
        private void UploadImage()
        {
            if (!Save()) return;
            SetDevice();
            if (!_easyIntegrator.TheDevice.CheckConnection())
            {
                MessageBus.Send(new ShowAlertMessage
                {
                    Message = "Unable to connect to device"
                });
                return;
            }

            OpenFileDialog fileDialog;
            // PNG is offered only when a subtype is known, the device is an Android PAX device or
            // S920 or PX7, and the subtype is not A35RC. Every other case, including an empty
            // subtype, asks for a 24-bit BMP.
            if (!string.IsNullOrEmpty(PaxDeviceSubTypes.CurrentPaxDeviceSubtype) &&
                !(!StaticMethods.IsPaxAndroidDevice() &&
                  !PaxDeviceSubTypes.CurrentPaxDeviceSubtype.ToUpper().Equals("S920") &&
                  !PaxDeviceSubTypes.CurrentPaxDeviceSubtype.ToUpper().Equals("PX7") ||
                  PaxDeviceSubTypes.CurrentPaxDeviceSubtype.ToUpper().Equals("A35RC")))
            {
                fileDialog = new OpenFileDialog { Filter = "PNG (*.png)|*.png" };
            }
            else
            {
                fileDialog = new OpenFileDialog { Filter = "Bitmap files (*.bmp)|*.bmp" };
            }

            var result = fileDialog.ShowDialog();
            // ShowDialog returns bool?, and only an explicit false (Cancel) returns here.
            if (result == false) return;

            // Guards against an empty file name before the worker thread starts.
            if (string.IsNullOrWhiteSpace(fileDialog.FileName))
            {
                MessageBus.Send(new ShowAlertMessage
                {
                    Message = "Please select file to upload."
                });
                return;
            }
            // deleteFirst true empties the working folder before the copies are made, so File.Copy
            // does not meet files left by an earlier run.
            UploadImage(fileDialog.FileName, true);
        }

        /// <summary>
        /// Does the upload on a background thread. Label and button updates are posted back to the
        /// UI thread through Dispatcher.BeginInvoke. The image is validated, copied under two fixed
        /// names, each copy is zipped, and the two zips are sent in order; the second is sent only
        /// if the first succeeded. The finally block deletes the working folder and restores the
        /// label and button on every exit path, including early returns.
        /// </summary>
        private void UploadImage(string filePath, bool deleteFirst) {
            if (!File.Exists(filePath)) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "File not found."
                });
                return;
            }

            // Fixed working folder under CommonApplicationData. DownloadImage writes into the same
            // folder, which is why it calls this overload with deleteFirst false.
            var tempStoragePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GalriNex\\EIServer\\Mt30Resources\\";

            var t = new Thread(() => {
                    ControlHelpers.UpdateContent updContent = ControlHelpers.UpdateContentControl;
                    ControlHelpers.UpdateVisibility updVisibility = ControlHelpers.UpdateControlVisibility;
                    // Shows a wait message and hides the action button while the upload runs,
                    // which prevents a second start.
                    Dispatcher.BeginInvoke(updContent, new object[] { lblStatus, "Please Wait" });
                    Dispatcher.BeginInvoke(updVisibility, new object[] { btnStartProcess, Visibility.Hidden });
                    
                    try {
                        // The image is opened only to check its size and pixel format. The cast to
                        // Bitmap throws for images that are not bitmaps, and the outer catch then
                        // logs the exception.
                        using (var image = System.Drawing.Image.FromFile(filePath)) {
                            var bmpImage = (Bitmap)image;

                            string unexpectedImageSizeMessage;
                            // The subtype decides the expected dimensions; see ValidateImageSize.
                            var validImageSize = ValidateImageSize(bmpImage, out unexpectedImageSizeMessage);
                            if (!validImageSize) {
                                // This return is inside the try block, so the finally block still
                                // removes the folder and restores the UI.
                                MessageBus.Send(new ShowAlertMessage {
                                    Message = unexpectedImageSizeMessage
                                });
                                return;
                            }

                            // BMP uploads must be 24 bits per pixel. PNG files skip this check.
                            if (filePath.EndsWith(".bmp") && bmpImage.PixelFormat != PixelFormat.Format24bppRgb) {
                                MessageBus.Send(new ShowAlertMessage {
                                    Message = "Unexpected pixel depth. Expected: 24"
                                });
                                return;
                            }
                        }

                        // The using block has already disposed the image here. That releases the
                        // lock Image.FromFile holds on the source file before it is copied.
                        if (Directory.Exists(tempStoragePath) && deleteFirst)
                            Directory.Delete(tempStoragePath, true);

                        Directory.CreateDirectory(tempStoragePath);


                        // For example, a source ending in .png becomes mt30_ad0.png, and any other
                        // name becomes mt30_ad0.r.
                        var fileFormat = filePath.EndsWith(".png") ? "png" : "r";

                        // Both names use the same extension, so the two copies differ only by the
                        // 0 or 1 suffix.
                        var imageLocation = tempStoragePath + "mt30_ad0." + fileFormat;
                        var imageLocation2 = tempStoragePath + "mt30_ad1." + fileFormat;

                        // File.Copy without overwrite throws IOException if a target already
                        // exists. Clearing the folder when deleteFirst is true, and deleting it in
                        // finally, keeps these names free between runs.
                        File.Copy(filePath, imageLocation);
                        File.Copy(filePath, imageLocation2);

                        var zipLocation = tempStoragePath + "mt30_ad0.zip";
                        var zipLocation2 = tempStoragePath + "mt30_ad1.zip";

                        // Each zip wraps one of the copies. The zip path comes first and the
                        // source file second.
                        StaticMethods.CreateZipFile(zipLocation, imageLocation);
                        StaticMethods.CreateZipFile(zipLocation2, imageLocation2);


                        // The second image is attempted only after the first upload reports
                        // success. A first failure ends with an alert and goes through finally.
                        var success = _easyIntegrator.TheDevice.UpdateImage(zipLocation);

                        if (!success) {
                            MessageBus.Send(new ShowAlertMessage {
                                Message = "Unable to update image"
                            });
                            return;
                        }

                        success = _easyIntegrator.TheDevice.UpdateImage(zipLocation2);

                        MessageBus.Send(new ShowAlertMessage {
                            Message = success ? "Success" : "Unable to update image"
                        });
                    }
                    catch (System.Exception ex) {
                        // Exceptions become a LogMessage only, so the user sees the status reset
                        // but no alert.
                        MessageBus.Send(new LogMessage {
                            Text = "Exception in MT30Control.btnUploadImage_Click - " + ex.Message
                        });
                    }
                    finally {
                        // Runs on every exit from the try, removing the copies and zips and
                        // showing the action button again.
                        if (Directory.Exists(tempStoragePath)) Directory.Delete(tempStoragePath, true);

                        Dispatcher.BeginInvoke(updContent, new object[] { lblStatus, string.Empty });
                        Dispatcher.BeginInvoke(updVisibility, new object[] { btnStartProcess, Visibility.Visible });
                    }
                }
            ) {
                // A background thread does not keep the process alive if the window closes during
                // an upload.
                IsBackground = true
            };
            t.Start();
        }

        /// <summary>
        /// Compares the image's pixel size with the size expected for the upper-cased current
        /// subtype. Dimensions must match exactly; for example, under the first case 480x272 passes
        /// and 481x272 fails. A subtype matching no case leaves validImageSize true, so any size is
        /// accepted. On failure, the out message names the expected size.
        /// </summary>
        private bool ValidateImageSize(Bitmap image, out string unexpectedImageSizeMessage) {
            var validImageSize = true;
            unexpectedImageSizeMessage = string.Empty;
            switch (PaxDeviceSubTypes.CurrentPaxDeviceSubtype.ToUpper()) {
                case "MT30-S":
                    if (image.Width != 480 || image.Height != 272)
                    {
                        unexpectedImageSizeMessage = "Unexpected image dimensions. Expected: 480x272px";
                        validImageSize = false;
                    }
                    break;
                case "S300":
                    if (image.Width != 240 || image.Height != 248) {
                        unexpectedImageSizeMessage = "Unexpected image dimensions. Expected: 240x248px";
                        validImageSize = false;
                    }
                    break;
                case "D210":
                    if (image.Width != 320 || image.Height != 200) {
                        unexpectedImageSizeMessage = "Unexpected image dimensions. Expected: 320x200px";
                        validImageSize = false;
                    }
                    break;
                // Stacked case labels share one size check.
                case "PX5":
                case "PX7":
                    if (image.Width != 800 || image.Height != 440)
                    {
                        unexpectedImageSizeMessage = "Unexpected image dimensions. Expected: 800x440px";
                        validImageSize = false;
                    }
                    break;
                case "S920":
                    if (image.Width != 240 || image.Height != 280)
                    {
                        unexpectedImageSizeMessage = "Unexpected image dimensions. Expected: 240x280px";
                        validImageSize = false;
                    }
                    break;
                case "A35":
                case "A35RC":
                    if (image.Width != 480 || image.Height != 800)
                    {
                        unexpectedImageSizeMessage = "Unexpected image dimensions. Expected: 480x800px";
                        validImageSize = false;
                    }
                    break;
                case "A920":
                case "A60":
                    if (image.Width != 720 || image.Height != 1280)
                    {
                        unexpectedImageSizeMessage = "Unexpected image dimensions. Expected: 720x1280px";
                        validImageSize = false;
                    }
                    break;
                case "ARIES6":
                    if (image.Width != 1280 || image.Height != 720)
                    {
                        unexpectedImageSizeMessage = "Unexpected image dimensions. Expected: 1280x720px";
                        validImageSize = false;
                    }
                    break;
                case "ARIES8":
                    if (image.Width != 800 || image.Height != 1280)
                    {
                        unexpectedImageSizeMessage = "Unexpected image dimensions. Expected: 800x1280px";
                        validImageSize = false;
                    }
                    break;
                case "Q30L":
                    if (image.Width != 800 || image.Height != 440)
                    {
                        unexpectedImageSizeMessage = "Unexpected image dimensions. Expected: 800x440px";
                        validImageSize = false;
                    }
                    break;
            }
            return validImageSize;
        }

        /// <summary>
        /// Index 2 (serial) shows the baud rate and COM port rows and hides the address and TCP
        /// port rows. Any other index reverses that and also makes the port/IP panel visible.
        /// </summary>
        private void CbCommType_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbCommType.SelectedIndex == 2) {
                BaudRateStackPanel.Visibility = Visibility.Visible;
                stpComPort.Visibility = Visibility.Visible;
                stpIpAddress.Visibility = Visibility.Collapsed;
                stpTcpPort.Visibility = Visibility.Collapsed;
            }
            else {
                BaudRateStackPanel.Visibility = Visibility.Collapsed;
                stpComPort.Visibility = Visibility.Collapsed;
                PortIPStackPanel.Visibility = Visibility.Visible;
                stpIpAddress.Visibility = Visibility.Visible;
                stpTcpPort.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Needs a LocationId. It saves and reloads the device, then downloads an image on a
        /// background thread, writes it as a BMP into the shared working folder, and passes it to
        /// UploadImage without clearing the folder first. UploadImage then owns the UI restore and
        /// the folder cleanup.
        /// </summary>
        private void DownloadImage() {
            if (!Save()) return;
            SetDevice();

            if (string.IsNullOrWhiteSpace(_easyIntegrator.ConfigFields.LocationId)) {
                MessageBus.Send(new ShowAlertMessage {
                    Message = "LocationID required for image download."
                });
                return;
            }

            var t = new Thread(() => {
                ControlHelpers.UpdateContent updContent = ControlHelpers.UpdateContentControl;
                ControlHelpers.UpdateVisibility updVisibility = ControlHelpers.UpdateControlVisibility;
                // The button is hidden here, and either the null-image branch or UploadImage's
                // finally block makes it visible again.
                Dispatcher.BeginInvoke(updContent, new object[] { lblStatus, "Please Wait" });
                Dispatcher.BeginInvoke(updVisibility, new object[] { btnStartProcess, Visibility.Hidden });

                var tempStoragePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GalriNex\\EIServer\\Mt30Resources\\";
                var completePath = tempStoragePath + "mt30_ad0.bmp";
                
                // Called from the worker thread. GetDeviceType therefore hops to the UI thread to
                // read the subtype.
                using (var image = VtsUpdate.GetMt30Image(_easyIntegrator.ConfigFields.LocationId, GetDeviceType(), _easyIntegrator.CommunicationFields.ReportingEndpoint)) {
                    if (image == null) {
                        MessageBus.Send(new ShowAlertMessage {
                            Message = "No image to download."
                        });

                        // This early exit never reaches UploadImage, so it restores the label and
                        // button itself.
                        Dispatcher.BeginInvoke(updContent, new object[] { lblStatus, string.Empty });
                        Dispatcher.BeginInvoke(updVisibility, new object[] { btnStartProcess, Visibility.Visible });
                        return;
                    }

                    // Created here because UploadImage is told not to recreate the folder.
                    if (!Directory.Exists(tempStoragePath)) Directory.CreateDirectory(tempStoragePath);

                    //save image as BMP
                    using (var imageStream = new MemoryStream()) {
                        using (var fileStream = new FileStream(completePath, FileMode.Create, FileAccess.ReadWrite)) {
                            image.Save(imageStream, ImageFormat.Bmp);
                            byte[] bitmapData = imageStream.ToArray(); // Get bytes from stream;

                            fileStream.Write(bitmapData, 0, bitmapData.Length); // Write bytes to file
                        }
                    }
                }

                // deleteFirst false keeps the file just written. Its copies are named mt30_ad0.r
                // and mt30_ad1.r, so they do not collide with the .bmp source.
                UploadImage(completePath, false);
            }) {
                IsBackground = true
            };
            t.Start();
        }

        /// <summary>
        /// Maps the current subtype to a Resource string, falling back to the default case for any
        /// other value, including null. The switch runs through a synchronous Dispatcher.Invoke, so
        /// deviceType is set before the return below. Unlike ValidateImageSize, this match is
        /// case-sensitive.
        /// </summary>
        private string GetDeviceType()
        {
            string deviceType = null;

            // Invoke blocks the calling thread until the delegate has run. When it is called on
            // the UI thread, the delegate runs immediately.
            Dispatcher.Invoke(new Action(() =>
            {
                switch (PaxDeviceSubTypes.CurrentPaxDeviceSubtype)
                {
                    case "S300":
                        deviceType = Resource.S300;
                        break;
                    case "D210":
                        deviceType = Resource.D210;
                        break;
                    default:
                        deviceType = Resource.MT30S;
                        break;
                }
            }));

            return deviceType;
        }

        /// <summary>
        /// Saves, then loads the device assembly as IEmv and stores it in TheDevice with the
        /// current port. The string returned by the swipe test is shown as-is.
        /// </summary>
        private void TestSwipe() {
            if (!Save()) return;

            _easyIntegrator.TheDevice = (IDevice)BritetecHAL.BritetecHal.LoadAssembly<IEmv>(_easyIntegrator, "ZalraVex.Mt30S.dll", "ZalraVex.Mt30S.Mt30S");
            _easyIntegrator.TheDevice.SetPort(cbPort.Text);

            var swipeResult = ((IEmv)_easyIntegrator.TheDevice).TestGetSwipe();

            MessageBus.Send(new ShowAlertMessage {
                Message = swipeResult
            });
        }

        /// <summary>
        /// Same sequence as TestSwipe, but runs the gift-card swipe test.
        /// </summary>
        private void TestGiftSwipe() {
            if (!Save()) return;

            _easyIntegrator.TheDevice = (IDevice)BritetecHAL.BritetecHal.LoadAssembly<IEmv>(_easyIntegrator, "ZalraVex.Mt30S.dll", "ZalraVex.Mt30S.Mt30S");
            _easyIntegrator.TheDevice.SetPort(cbPort.Text);
            var swipeResult = ((IEmv)_easyIntegrator.TheDevice).TestGiftGetSwipe();

            MessageBus.Send(new ShowAlertMessage
            {
                Message = swipeResult
            });
        }

        /// <summary>
        /// Runs the connection test first, then saves again and pings the address. If the ping
        /// succeeds, it reads each variable name listed, one per line, in PaxVars.ini in the
        /// application folder. Each value is queried from the device in turn, shown live in a
        /// non-modal dialog, logged, and written to a timestamped file. Failures show a message box
        /// and send a LogMessage.
        /// </summary>
        private void GetAllSettings()
        {

            Test();


            if (!Save()) return;

            try
            {
                var ping = new Ping();
                // The ping status is compared by its name, so only IPStatus.Success counts as
                // reachable.
                var pingReply = ping.Send(tbIpAddress.Text);
                if (pingReply != null && string.Equals(pingReply.Status.ToString(), "Success"))
                {

                    var varsFilePath = AppDomain.CurrentDomain.BaseDirectory + "PaxVars.ini";
                    // The file name has minute resolution, so two runs in the same minute produce
                    // the same name, and WriteAllText replaces the first file.
                    var outputFilePath = "C:\\ProgramData\\GalriNex\\Log\\EIServer\\PAXSettings-" +
                                         DateTime.Now.ToString("yyyy_MM_ddTHH_mm") + ".log";


                    var variableNames = File.ReadAllLines(varsFilePath);
                    var results = "";


                    // Serial number and machine name head both the dialog and the saved file.
                    results += "SerialNumber\t" + _easyIntegrator.SerialNumberDeviceInfo.SerialNumber + "\r\n";
                    results += "ComputerName\t" + System.Environment.MachineName + "\r\n";

                    BritetecDialogShowAllSettings settingsPanel = new BritetecDialogShowAllSettings();
                    settingsPanel.HeaderLabel.Content = "Show All Settings";
                    // The paragraph is kept so the loop below can append lines to the open dialog.
                    var tx = new Paragraph();
                    tx.Inlines.Add(results);
                    settingsPanel.ShowAllSettingsRTB.Document.Blocks.Add(tx);
                    settingsPanel.Show();

                    foreach (var item in variableNames)
                    {
                        // Each line is the variable name, a tab, the device's value and CRLF, for
                        // example "name\tvalue\r\n".
                        var val = item + "\t" + GetVariable(item) + "\r\n";

                        results += val;

                        tx.Inlines.Add(val);
                        // The loop runs on the UI thread, so DoEvents lets the dialog repaint
                        // between device reads.
                        System.Windows.Forms.Application.DoEvents();
                    }

                    if (!string.IsNullOrWhiteSpace(results))
                    {
                        _easyIntegrator.Log.log("Get Full Vars:\n" + results + "\r\n", Verbosity.Info);
                        File.WriteAllText(outputFilePath, results);
                    }

                    tx.Inlines.Add("\r\nAll Variables Read.  Results are also saved in: " + outputFilePath + "\r\n");

                }
                else
                {
                    // A failed ping shows a modal box and is logged. Nothing is written to the
                    // settings file.
                    System.Windows.MessageBox.Show("Unable to ping device", "Ping Failure", System.Windows.MessageBoxButton.OK);
                    MessageBus.Send(new LogMessage
                    {
                        Text = "Unable to ping device."
                    });
                }

            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unexpected Exception.  See log file for more information", "Ping Failure", System.Windows.MessageBoxButton.OK);
                MessageBus.Send(new LogMessage
                {
                    Text = $"Exception in Mt30SControl.btnTest_Click - {ex.Message}"
                });
            }
        }



        /// <summary>
        /// Saves, reloads the device, disables the action button and reads the terminal's dateTime
        /// variable. The drift from local time sets the second alert line and its colour. It then
        /// checks the connection and alerts with the result. The button is re-enabled on both the
        /// success and exception paths.
        /// </summary>
        private void Test()
        {
            if (!Save()) return;

            try
            {


                SetDevice();
                btnStartProcess.IsEnabled = false;

                var localTime = string.Empty;
                // Both flags start true, so a blank dateTime leaves them set and the second line
                // shows red.
                var offByOverAnHour = true;
                var offByOverThreeMinutes = true;
                var dateTime = GetVariable("dateTime");


                bool result;
                if (string.IsNullOrWhiteSpace(dateTime))
                {
                    localTime = "Terminal returned invalid date time.";
                }
                else
                {
                    // DateTime.ParseExact throws on any value that is not 14 digits in
                    // yyyyMMddHHmmss form. The catch below logs the error and re-enables
                    // btnStartProcess.
                    var TerminalDateTime = DateTime.ParseExact(dateTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    var myDateTime = DateTime.Now;
                    // The terminal clock counts as out of sync past one hour of drift in either
                    // direction. For example, a difference of 61 minutes gives TotalHours of about
                    // 1.02, so offByOverAnHour is true.
                    offByOverAnHour = Math.Abs(myDateTime.Subtract(TerminalDateTime).TotalHours) > 1;
                    // With the one-hour rule, the result is three bands. Drift up to 3 minutes
                    // shows the time in white. Over 3 minutes and up to 1 hour shows "Terminal
                    // returned invalid date time." in red. Over 1 hour shows the time marked OUT
                    // OF SYNC in red. For example, a 2-minute drift is white and a 5-minute drift
                    // is red.
                    offByOverThreeMinutes = Math.Abs(myDateTime.Subtract(TerminalDateTime).TotalMinutes) > 3;
                    localTime = offByOverAnHour
                        ? $"PAX Terminal Time {TerminalDateTime} OUT OF SYNC"
                        : offByOverThreeMinutes ? "Terminal returned invalid date time." : $"PAX Terminal Time {TerminalDateTime}";
                }

                // The connection is checked after the clock read. When it fails, Message2 is
                // empty, but the colour still follows the drift flags.
                result = _easyIntegrator.TheDevice.CheckConnection();

                MessageBus.Send(
                    new ShowAlertMessage
                    {
                        Message = result
                            ? "Successfully connected to " + PaxDeviceSubTypes.CurrentPaxDeviceSubtype + " device"
                            : "Cannot connect to device",
                        Message2 = result ? localTime : "",
                        Message2Color = offByOverAnHour || offByOverThreeMinutes
                            ? new SolidColorBrush { Color = System.Windows.Media.Colors.Red }
                            : new SolidColorBrush { Color = System.Windows.Media.Colors.White }
                    });

                // Queued through BeginInvoke, so the re-enable runs after this handler returns.
                // The catch path re-enables the button directly.
                Dispatcher.BeginInvoke(new Action(() => btnStartProcess.IsEnabled = true));

            }
            catch (System.Exception ex)
            {
                _easyIntegrator.Log.log("Exception in Mt30SControl.btnTest_Click - " + ex.Message,
                    Verbosity.Info);
                btnStartProcess.IsEnabled = true;
            }

        }

        /// <summary>
        /// Runs the action whose index is selected in cbActions, from 0 (connection test) to 6
        /// (settings dump). Any other index does nothing.
        /// </summary>
        private void btnStartProcess_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
            switch (cbActions.SelectedIndex)
            {
                case 0:
                    Test();
                    break;
                case 1:
                    TestSwipe();
                    break;
                case 2:
                    TestGiftSwipe();
                    break;
                case 3:
                    Reboot();
                    break;
                case 4:
                    UploadImage();
                    break;
                case 5:
                    // Clock update. It saves, loads the device as IPax with the current port, and
                    // then reads and sets the terminal time on a separate STA thread. WPF requires
                    // STA for the confirmation dialog shown there.
                    if (!Save()) return;
                    _easyIntegrator.TheDevice = (IDevice)BritetecHAL.BritetecHal.LoadAssembly<IPax>(_easyIntegrator, "ZalraVex.Mt30S.dll", "ZalraVex.Mt30S.Mt30S");
                    _easyIntegrator.TheDevice.SetPort(cbPort.Text);
                    // Written by the worker thread and read after Join. Join guarantees the worker
                    // has finished and its write is visible here.
                    var success = false;
                    var setTimeThread = new Thread(() =>
                    {
                        var terminalDateText = GetVariable("dateTime");
                        if (string.IsNullOrWhiteSpace(terminalDateText))
                        {
                            MessageBus.Send(new ShowAlertMessage
                            {
                                Message = "Terminal returned invalid date time."
                            });
                            // An early return leaves success false, so the "Not Updated." alert
                            // below follows this one.
                            return;
                        }

                        // The terminal's dateTime variable is parsed as exactly 14 digits,
                        // yyyyMMddHHmmss, with the invariant culture. Any other shape is reported
                        // as an invalid date time.
                        DateTime terminalTime;
                        if (!DateTime.TryParseExact(terminalDateText, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out terminalTime))
                        {
                            MessageBus.Send(new ShowAlertMessage
                            {
                                Message = "Terminal returned invalid date time."
                            });
                            return;
                        }
                        var myTime = DateTime.Now;

                        // Opens a SimpleInjector thread-scoped scope on this worker thread, so
                        // thread-scoped registrations resolve here. The scope is disposed after
                        // the dialog closes.
                        using (ThreadScopedLifestyle.BeginScope(Kernel.Container))
                        {
                            var dialog = Kernel.Container.GetInstance<IBritetecDialog>();
                            // The question view model is attached to the dialog. Its Result is
                            // read once the modal ShowDialog returns.
                            var questionDialog = dialog.SetViewModel<IBritetecQuestionDialogViewModel>();

                            questionDialog.Title = "Terminal Time";
                            questionDialog.Message = $"Current Terminal Time is: {terminalTime}" + Environment.NewLine +
                                                     Environment.NewLine + $"Set Time to: {myTime.ToString("G")}";

                            dialog.ShowDialog();

                            if (questionDialog.Result)
                            {
                                // The new time is written in the same 14-digit yyyyMMddHHmmss form
                                // the read side parses, taken from local time at the moment the
                                // dialog opened.
                                success = SetVariable("dateTime", myTime.ToString("yyyyMMddHHmmss"));
                            }
                        }


                    });
                    setTimeThread.SetApartmentState(ApartmentState.STA);

                    setTimeThread.Start();
                    // The UI thread waits here until the dialog is closed and the worker finishes.
                    setTimeThread.Join();

                    MessageBus.Send(new ShowAlertMessage
                    {
                        Message = success ? "Terminal Time Updated!" : "Not Updated."
                    });
                    break;
                case 6:
                    GetAllSettings();
                    break;
            }
        }

        /// <summary>
        /// Enables DefaultToToken only for index 1, reloading its value from the stored attribute
        /// each time. For example, an unsaved tick is replaced by the stored value when the user
        /// switches away and back. Any other index clears and disables it, so Save then stores
        /// False.
        /// </summary>
        private void cbTokenMethod_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbTokenMethod.SelectedIndex == 1)
            {
                cbDefaultToToken.IsEnabled = true;
                cbDefaultToToken.IsChecked = StaticMethods.GetBoolField(_elem, Defaulttotoken);
            }
            else
            {
                cbDefaultToToken.IsChecked = false;
                cbDefaultToToken.IsEnabled = false;
            }
        }
        /// <summary>
        /// A blank name returns an empty string without contacting the device. Otherwise TheDevice
        /// is cast to IPax for the query.
        /// </summary>
        private string GetVariable(string varName)
        {
            if (string.IsNullOrWhiteSpace(varName))
                return string.Empty;

            return ((IPax)_easyIntegrator.TheDevice).GetVariable(varName);
        }

        /// <summary>
        /// Returns false without contacting the device when either the name or the value is blank.
        /// Otherwise it returns the device's own result.
        /// </summary>
        private bool SetVariable(string varName, string varValue)
        {
            if (string.IsNullOrWhiteSpace(varName))
            {
                return false;
            }
            return !string.IsNullOrWhiteSpace(varValue) && ((IPax)_easyIntegrator.TheDevice).SetVariable(varName, varValue);
        }

        /// <summary>
        /// Re-enables both dependent boxes but leaves them unchecked, since unchecking cleared
        /// them.
        /// </summary>
        private void CbAllowManualEntry_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbDefaultToManual.IsEnabled = true;
            cbSkipSignatureDefault.IsEnabled = true;
        }

        /// <summary>
        /// Without manual entry, neither default-to-manual nor skip-signature can stay on, so both
        /// are cleared and locked.
        /// </summary>
        private void CbAllowManualEntry_OnUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbDefaultToManual.IsChecked = false;
            cbDefaultToManual.IsEnabled = false;

            cbSkipSignatureDefault.IsChecked = false;
            cbSkipSignatureDefault.IsEnabled = false;
        }


        /// <summary>
        /// Each call loads a new device instance from ZalraVex.Mt30S.dll, replaces TheDevice, and
        /// applies only the COM port text.
        /// </summary>
        public void SetDevice() {
            // Save ends by calling this, so after a successful Save TheDevice already reflects
            // cbPort.Text.
            _easyIntegrator.TheDevice = BritetecHAL.BritetecHal.LoadAssembly<IDevice>(_easyIntegrator, "ZalraVex.Mt30S.dll",
                "ZalraVex.Mt30S.Mt30S");

            _easyIntegrator.TheDevice.SetPort(cbPort.Text);
        }
        /// <summary>
        /// Raised only through OnPropertyChanged below.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null) {
                handler(this, e);
            }
        }
    }
}
