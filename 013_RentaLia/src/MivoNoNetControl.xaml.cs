/*
 * Settings panel for gateway credentials, optional master-location credentials, recurring
 * payments, EI port and timeouts, and EmergePay access, all kept as attributes of the Params
 * element. The constructor runs stored credentials through Hatzfana.iHatzfen into the controls.
 * SaveSettings runs them through Hatzfana.hatzfen, pushes every value into the integrator's
 * CommunicationFields and ConfigFields, and then writes those field values back to the XML.
 * Checkbox handlers show or hide the master-location inputs. Editing the EmergePay OID or token
 * recomputes the manual-transaction checkbox, and UseEmergePay relays a notification to the
 * handler given to the constructor.
 */
using System;
using System.Windows;
using System.Xml;
using ZalraVex.Interface;
using HardwareLibrary;
using static ZalraVex.Interface.StaticMethods;


namespace RentaLia
{
    public partial class MivoNoNetControl : IProcessorControl
    {
        private readonly IEasyIntegrator _easyIntegrator;
        private readonly XmlElement _parameters;

        #region private const XML element strings

        /// <summary>
        /// These attribute names are shared by loading and saving, so a rename must keep both sides
        /// pointing at the same key.
        /// </summary>
        private const string UserName = "UserName";
        private const string Password = "Password";
        private const string Recurring = "Recurring";
        private const string IsMultiLocation = "IsMultiLocation";
        private const string MultiLocUserName = "MultiLocUserName";
        private const string MultiLocPassword = "MultiLocPassword";
        private const string EiPort = "EiPort";
        private const string EiTimeout = "EiTimeout";
        private const string ResultsScreenTimeout = "ResultsScreenTimeout";

        #endregion

        #region Csontructor

        /// <inheritdoc />
        public MivoNoNetControl(IEasyIntegrator easyIntegrator, EventHandler<RoutedEventArgs> eventHandler)
        {
            _easyIntegrator = easyIntegrator;
            // The caller's handler receives whatever NotifyToUseEmergePay forwards.
            UseEmergePay += eventHandler;
            InitializeComponent();
            _parameters = easyIntegrator.DocParams.DocumentElement.GetElement("Params");

            // load the saved settings
            tbSourceKey.Text = Hatzfana.iHatzfen(_parameters.GetAttribute(UserName));
            pbPassword.Password = Hatzfana.iHatzfen(_parameters.GetAttribute(Password));
            cbRecurringPayments.IsChecked = _parameters.GetBoolField(Recurring);
            cbUseMasterLocation.IsChecked = _parameters.GetBoolField(IsMultiLocation);
            tbMasterLocationSourceKey.Text = Hatzfana.iHatzfen(_parameters.GetAttribute(MultiLocUserName));
            pbMasterLocationPin.Password = Hatzfana.iHatzfen(_parameters.GetAttribute(MultiLocPassword));

            // The chained assignment gives all four master-location controls the same visibility.
            // Hidden keeps their layout space, so the form does not shift when they appear.
            lblMasterLocationPin.Visibility =
                lblMasterLocationSourceKey.Visibility =
                tbMasterLocationSourceKey.Visibility =
                pbMasterLocationPin.Visibility = cbUseMasterLocation.IsChecked.Value ? Visibility.Visible : Visibility.Hidden;

            var port = _parameters.GetAttribute(EiPort);
            var timeout = _parameters.GetAttribute(EiTimeout);
            var screenTimeout = _parameters.GetAttribute(ResultsScreenTimeout);
            // Missing or blank attributes fall back to 8000, 3600 and 60. These match the
            // fallbacks SaveSettings applies to zero values.
            tbServerPort.Text = string.IsNullOrWhiteSpace(port) ? "8000" : port;
            tbEiServerTimeout.Text = string.IsNullOrWhiteSpace(timeout) ? "3600" : timeout;
            tbResultsScreenTimeout.Text = string.IsNullOrWhiteSpace(screenTimeout) ? "60" : screenTimeout;
            IsDirty = false;

            // The EmergePay attribute names come from ConfigFields, not the local constants. The
            // OID is stored as plain text while the token goes through iHatzfen like the other
            // credentials.
            tbOid.Text = _parameters.GetAttribute(_easyIntegrator.ConfigFields.EMERGEPAYOID);
            pbAuthToken.Password = Hatzfana.iHatzfen(_parameters.GetAttribute(_easyIntegrator.ConfigFields.EMERGEPAYAUTHTOKEN));
            // Set last, so the stored flag replaces any value ShouldUseEmergePay assigned when the
            // OID and token were filled in.
            cbUseEmergePayForManualTrans.IsChecked = _parameters.GetBoolField(_easyIntegrator.ConfigFields.USEEMERGEPAYFORMANUALTRANSACTIONS);
        }

        #endregion

        #region IProcessorControl weiter

        public void SaveSettings()
        {
            // Credentials are encoded once here. The same encoded values are then written to the
            // XML.
            _easyIntegrator.CommunicationFields.UserName = Hatzfana.hatzfen(tbSourceKey.Text);
            _easyIntegrator.CommunicationFields.UserPassword = Hatzfana.hatzfen(pbPassword.Password);
            _easyIntegrator.CommunicationFields.MultiLocationUserName = Hatzfana.hatzfen(tbMasterLocationSourceKey.Text);
            _easyIntegrator.CommunicationFields.MultiLocationPassword = Hatzfana.hatzfen(pbMasterLocationPin.Password);
            _easyIntegrator.ConfigFields.Recurring = cbRecurringPayments.IsChecked.Value;
            _easyIntegrator.CommunicationFields.IsMultiLocation = cbUseMasterLocation.IsChecked.Value;
            // TryParse leaves 0 when parsing fails, so blank or non-numeric text is treated like a
            // typed 0. For example, "abc" gives 0, which the next lines turn into 3600. Negative
            // numbers pass through unchanged.
            int.TryParse(tbEiServerTimeout.Text, out var timeoutSeconds);
            int.TryParse(tbResultsScreenTimeout.Text, out var screenTimeoutSeconds);
            int.TryParse(tbServerPort.Text, out var serverPort);
            _easyIntegrator.CommunicationFields.EiTimeout = timeoutSeconds == 0 ? 3600 : timeoutSeconds;
            _easyIntegrator.ConfigFields.ResultsScreenTimeout = screenTimeoutSeconds == 0 ? 60 : screenTimeoutSeconds;
            _easyIntegrator.CommunicationFields.EiPort = serverPort == 0 ? 8000 : serverPort;

            // Attributes are written from the integrator fields, so the XML gets the encoded
            // credentials and the defaulted numbers. For example, an empty port box is saved as
            // "8000".
            _parameters.SetAttribute(MultiLocPassword, _easyIntegrator.CommunicationFields.MultiLocationPassword);
            _parameters.SetAttribute(MultiLocUserName, _easyIntegrator.CommunicationFields.MultiLocationUserName);
            _parameters.SetAttribute(IsMultiLocation, _easyIntegrator.CommunicationFields.IsMultiLocation.ToString());
            _parameters.SetAttribute(Recurring, _easyIntegrator.ConfigFields.Recurring.ToString());
            _parameters.SetAttribute(Password, _easyIntegrator.CommunicationFields.UserPassword);
            _parameters.SetAttribute(UserName, _easyIntegrator.CommunicationFields.UserName);
            _parameters.SetAttribute(EiPort, _easyIntegrator.CommunicationFields.EiPort.ToString());
            _parameters.SetAttribute(EiTimeout, _easyIntegrator.CommunicationFields.EiTimeout.ToString());
            _parameters.SetAttribute(ResultsScreenTimeout, _easyIntegrator.ConfigFields.ResultsScreenTimeout.ToString());

            //emergepay
            _easyIntegrator.ConfigFields.EmergepayOid = tbOid.Text;
            // The token is encoded like the other credentials, while the OID above is saved
            // exactly as typed.
            _easyIntegrator.ConfigFields.EmergepayAuthToken = Hatzfana.hatzfen(pbAuthToken.Password);
            _easyIntegrator.ConfigFields.UseEmergepayForManualTransactions = cbUseEmergePayForManualTrans.IsChecked.Value;

            _parameters.SetAttribute(_easyIntegrator.ConfigFields.EMERGEPAYOID, _easyIntegrator.ConfigFields.EmergepayOid);
            _parameters.SetAttribute(_easyIntegrator.ConfigFields.EMERGEPAYAUTHTOKEN, _easyIntegrator.ConfigFields.EmergepayAuthToken);
            _parameters.SetAttribute(_easyIntegrator.ConfigFields.USEEMERGEPAYFORMANUALTRANSACTIONS, _easyIntegrator.ConfigFields.UseEmergepayForManualTransactions.ToString());
        }

        public bool IsDirty { get; set; }
        /// <summary>
        /// Reads the text box live, so it reflects edits that have not been saved yet.
        /// </summary>
        public string SourceKey => tbSourceKey.Text;

        #endregion

        #region event handlers for controls

        /// <summary>
        /// Shared by the text boxes on this panel to record that something changed since loading or
        /// saving.
        /// </summary>
        private void SettingChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            IsDirty = true;
        }

        private void Checked(object sender, RoutedEventArgs e)
        {
            IsDirty = true;
            // Several checkboxes share this handler. The master-location checkbox is identified by
            // matching the hash code of the event source with the control's hash code, and only
            // that checkbox changes visibility.
            if (e.Source.GetHashCode() == cbUseMasterLocation.GetHashCode())
            {
                lblMasterLocationPin.Visibility =
                    lblMasterLocationSourceKey.Visibility =
                    tbMasterLocationSourceKey.Visibility =
                    pbMasterLocationPin.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The same source test as Checked, but it hides the master-location inputs.
        /// </summary>
        private void UnChecked(object sender, RoutedEventArgs e)
        {
            IsDirty = true;
            if (e.Source.GetHashCode() == cbUseMasterLocation.GetHashCode())
            {
                lblMasterLocationPin.Visibility =
                    lblMasterLocationSourceKey.Visibility =
                    tbMasterLocationSourceKey.Visibility =
                    pbMasterLocationPin.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// PasswordBox raises PasswordChanged rather than TextChanged, so password edits need their
        /// own dirty handler.
        /// </summary>
        private void PinChanged(object sender, RoutedEventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Forwards the sender and arguments unchanged. Nothing happens when no handler is
        /// subscribed.
        /// </summary>
        private void NotifyToUseEmergePay(object sender, RoutedEventArgs e)
        {
            UseEmergePay?.Invoke(sender, e);
        }

        private void TbOid_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ShouldUseEmergePay();
        }

        private void PbAuthToken_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ShouldUseEmergePay();
        }

        /// <summary>
        /// Whether or not we should use EmergePay for manual transactions should rely on whether or not the user has provided the necessary access credentials,
        /// which at this moment are the EmergePay OID and the Authorizarion token.
        /// </summary>
        private void ShouldUseEmergePay()
        {
            // Guards against the handler running before the checkbox field has been assigned.
            if (cbUseEmergePayForManualTrans != null)
                cbUseEmergePayForManualTrans.IsChecked = tbOid.Text.Length > 0 && pbAuthToken.Password.Length > 0;
        }

        /// <summary>
        /// Subscribed in the constructor with the handler passed in by the caller.
        /// </summary>
        public event EventHandler<RoutedEventArgs> UseEmergePay;
        #endregion
    }
}
