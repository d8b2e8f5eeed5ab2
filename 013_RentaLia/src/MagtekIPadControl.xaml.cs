/*
 * Settings panel for a card-reading pinpad. The constructor reads the pinpad section of the
 * integrator's document parameters and shows whether this device is the selected one, along with
 * its two signature options. If the unit answers, the constructor also loads the unit's user
 * configuration into read-only labels and editable reader controls. The _ignore flag stops
 * selection checkbox events raised by code from writing back to the document. Send pushes edited
 * reader settings to the unit, test swipe requests a card and shows its tracks, and Save takes the
 * unit offline and stores the signature flags.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Messaging;
using Messaging.Messages;
using ZalraVex.Interface;
using ZalraVex.MagtekIPad;
using BritetecHAL;
using HardwareLibrary;
using IPADLib;

namespace RentaLia
{
	/// <summary>
	/// Interaction logic for MagtekIPadControl.xaml.
	/// </summary>
	public partial class MagtekIPadControl : UserControl, IMagtekIPadControl
	{
		public static string REQUESTSIGNATURE = "RequestSignature";
		public static string SHOWSIGNATURE = "ShowSignature";
		public static string SIGNATURETIMEOUT = "SignatureTimeout";

		private readonly IEasyIntegrator _easyIntegrator;

		private readonly XmlElement _elem;
		private readonly XmlElement _elemPinpad;

		private const string DeviceName = "MagTek IPad";

		private readonly MagtekIPad _magtekIPad;

		/// <summary>
		/// Starts true so the Checked/Unchecked handlers fired while the constructor sets
		/// cbSelectDevice do nothing; it is cleared once initial values are set and raised again
		/// around later changes made by code.
		/// </summary>
		private bool _ignore = true;
		private MagtekIPadConfig _magConfig;

		public MagtekIPadControl(IEasyIntegrator easyIntegrator)
		{
			_easyIntegrator = easyIntegrator;

			InitializeComponent();

			var devices = BritetecHal.PresentDevices("Devices");
			var deviceInfo = devices.FirstOrDefault(pd => pd.DeviceName.Equals(DeviceName));

			_magtekIPad = new MagtekIPad(_easyIntegrator);
			MessageBus.Receive<DisposeDevice>(this, _ => _magtekIPad.HardReset());

			var elemDevices = _easyIntegrator.DocParams.DocumentElement.GetElement("Devices");
			_elemPinpad = elemDevices.GetElement("Pinpads");
			_elem = _elemPinpad.GetElement("MagtekIPad");

			var selected = _elemPinpad.GetAttribute("SelectedDevice");
			// Either the exact device name or a lower-case "magtekipad" counts as selected here,
			// while UpdateSelectedDeviceState accepts only the exact name.
			cbSelectDevice.IsChecked = selected.Equals(DeviceName) || selected.ToLower().Equals("magtekipad");

			cbRequestSignature.IsChecked = _elem.GetBoolField(REQUESTSIGNATURE, true);
			cbShowSignature.IsChecked = _elem.GetBoolField(SHOWSIGNATURE, true);

			cbAccountMask.ToolTip = "Account Mask needs to be Disabled";
			cbTrack1.ToolTip = "Track 2 Needs to be Required";
			cbTrack2.ToolTip = "Track 2 Needs to be Required";
			_ignore = false;

			try
			{
				// When the unit is not reachable, the constructor returns early, so _magConfig
				// stays null and the reader controls keep their XAML defaults.
				if (_magtekIPad == null || _magtekIPad.CheckConnection() == false)
				{
					lblUnavailable.Visibility = Visibility.Visible;
					return;
				}

				populateControls();

				// The editable reader controls and the send button are enabled only when the unit
				// reports its configuration as unlocked. If populateControls failed before
				// assigning _magConfig, this line throws and the catch below logs it.
				cbAccountMask.IsEnabled = btnSendSettings.IsEnabled =
					cbAcceptDL.IsEnabled = cbTrack3.IsEnabled = cbTrack2.IsEnabled = cbTrack1.IsEnabled = !_magConfig.ConfigurationLocked;
			}
			catch (Exception ex)
			{
				_easyIntegrator.Log.log($"Exception in MagtekIPadControl constructor : {ex.Message}", Verbosity.Info);
			}
		}

		private void populateControls()
		{
			try
			{
				// Reads the configuration from the unit and wraps it, so the labels and controls
				// below all show the same snapshot.
				var config = _magtekIPad.pp.GetUserConfig();
				_magConfig = new MagtekIPadConfig(config);

				lblConfiguration.Content = _magConfig.ConfigurationLocked ? "Locked" : "Unlocked";
				lblBitmap.Content = _magConfig.BitmapLocked ? "Locked" : "Unlocked";
				lblRequireAuth.Content = _magConfig.RequireAuthentication ? "Yes" : "No";

				lblMaskCharacter.Content = _magConfig.MaskCharacter.ToString();
				lblLeadCharacters.Content = _magConfig.LeadingCharacters.ToString();
				lblTrailingCharacters.Content = _magConfig.TrailingCharacters.ToString();

				cbAccountMask.IsChecked = _magConfig.EnableMasking;
				cbAcceptDL.IsChecked = _magConfig.Aamva;
				cbTrack1.SelectedIndex = mapTrack(_magConfig.Track1DropDown);
				cbTrack2.SelectedIndex = mapTrack(_magConfig.Track2DropDown);
				cbTrack3.SelectedIndex = mapTrack(_magConfig.Track3DropDown);
			}
			catch (Exception ex)
			{
				_easyIntegrator.Log.log($"Exception in DlgMagtekIPad.populateControls : {ex.Message}", Verbosity.Info);
				// On failure the pinpad handle is cleared.
				_magtekIPad.pp = null;
			}
		}

		/// <summary>
		/// Turns the stored track setting into a dropdown index: 0→0, 1→1 and 3→2. Any other byte,
		/// for example 2, shows as index 0.
		/// </summary>
		private static int mapTrack(byte track)
		{
			switch (track)
			{
				case 0:
					return 0;
				case 1:
					return 1;
				case 3:
					return 2;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Always returns true. Each signature flag is stored as the string "True" or "False".
		/// </summary>
		public bool Save()
		{
			_magtekIPad?.Offline();

			StaticMethods.SetAttribute(_elem, REQUESTSIGNATURE, cbRequestSignature.IsChecked.Value.ToString());
			StaticMethods.SetAttribute(_elem, SHOWSIGNATURE, cbShowSignature.IsChecked.Value.ToString());

			return true;
		}

		public void Dispose()
		{
			// The dispatcher belongs to the window hosting this panel, so it is left running.
		}

		private void btnSendSettings_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The unit is brought online first. Then the dropdown indexes and checkboxes are
				// folded into _magConfig and its Config is sent. Any failure is shown to the user
				// through ShowException.
				_magtekIPad.Online();

				_magConfig.setMSR(cbTrack1.SelectedIndex, cbTrack2.SelectedIndex, cbTrack3.SelectedIndex, cbAcceptDL.IsChecked.Value);
				_magConfig.setMasking(cbAccountMask.IsChecked.Value);

				_magtekIPad.SetMsr(_magConfig.Config);

				MessageBus.Send(new ShowAlertMessage { Message = "Settings Have Been Sent to Unit" });
			}
			catch (Exception ex)
			{
				MessageBus.Send(new ShowException { Exception = ex });
			}
		}

		private void DisplayCardData(CardData c)
		{
			// Each raw track is decoded as ASCII, replacing whatever the previous swipe left in
			// the box.
			var encoder = new ASCIIEncoding();
			tbSwipe.Text = string.Empty;
			tbSwipe.Visibility = Visibility.Visible;

			tbSwipe.AppendText("Track 1: " + encoder.GetString(c.Track1, 0, c.Track1.Length) + Environment.NewLine);
			tbSwipe.AppendText("Track 2: " + encoder.GetString(c.Track2, 0, c.Track2.Length) + Environment.NewLine);
			tbSwipe.AppendText("Track 3: " + encoder.GetString(c.Track3, 0, c.Track3.Length) + Environment.NewLine);
		}

		private void CardSwipedEvent(object sender, CardRequestCompleteEventArgs e)
		{

			try
			{
				// Device events can arrive off the UI thread, so the handler re-posts itself to
				// the dispatcher with the same arguments and returns; the second call passes this
				// check.
				if (!Dispatcher.CheckAccess())
				{
					_easyIntegrator.Log.log("DlgMagtekIPadTest :Invoke required for MagTek card swiped event", Verbosity.Info);
					Dispatcher.BeginInvoke(new CardRequestCompleteEventHandler(CardSwipedEvent), sender, e);
					return;
				}

				// Operations that did not complete are ignored.
				if (e.OpStatus != OpStatus.OK)
					return;

				// A good read is displayed and the unit reset. A bad read asks for the card again
				// (timeout 25, invalid-card beep) so the user can retry.
				if (e.CardStatus == CardStatus.OK)
				{
					var cd = e.card;
					_easyIntegrator.Log.log($"MagtekIPadControl : Swiped card success.", Verbosity.Info);
					DisplayCardData(cd);
					_easyIntegrator.Log.log($"MagtekIPadControl : Displayed card data.", Verbosity.Info);
					_magtekIPad.HardReset();
					_easyIntegrator.Log.log($"MagtekIPadControl : Reset the pinpad.", Verbosity.Info);
				}
				else 
					_magtekIPad.pp.RequestCard(25, CardMsg.TRACKSLOAD, Buzzer.INVALIDBEEP);
			}
			catch (Exception ex)
			{
				_easyIntegrator.Log.log($"Exception in MagtekIPadControl.CardSwipedEvent : {ex.Message}", Verbosity.Info);
			}

		}

		private void btnTestSwipe_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				_magtekIPad.HardReset();
				_magtekIPad.Online();

				// The handler is attached before the request so that its completion reaches
				// CardSwipedEvent.
				_magtekIPad.pp.CardRequestCompleteEvent += CardSwipedEvent;

				_magtekIPad.pp.RequestCard(60, CardMsg.SWIPECARD, Buzzer.NOBEEP);
			}
			catch (Exception ex)
			{
				_easyIntegrator.Log.log($"Exception in MagtekIPadControl.btnTestSwipe_Click : {ex.Message}", Verbosity.Info);
			}
		}

		private void cbSelectDevice_Checked(object sender, RoutedEventArgs e)
		{
			if (_ignore)
				return;

			UpdateSelectedDevice(DeviceName);
		}

		private void cbSelectDevice_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_ignore)
				return;

			UpdateSelectedDevice(string.Empty);
		}

		private void UpdateSelectedDevice(string value)
		{
			// When the security check fails, the checkbox is flipped back with _ignore raised, so
			// the revert does not re-enter this method, and the document is left unchanged.
			if (SecurityHelper.CheckSecurity(_easyIntegrator) == false)
			{
				_ignore = true;
				cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
				_ignore = false;

				return;
			}
			_elemPinpad.SetAttribute("SelectedDevice", value);
			// Subscribers are told the selection changed only after the attribute is written.
			MessageBus.Send(new DeviceSelected());
		}

		public void UpdateSelectedDeviceState()
		{
			_ignore = true;
			// Syncs the checkbox from the document with _ignore raised, so the change is not
			// written back.
			cbSelectDevice.IsChecked = _elemPinpad.GetAttribute("SelectedDevice").Equals(DeviceName);
			_ignore = false;
		}
	}
}
