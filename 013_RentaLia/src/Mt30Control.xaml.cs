/*
 * A settings panel for the PAX MT30 pinpad, backed by the MT30 element under Devices/Pinpads in
 * the integrator's shared XML document. The constructor fills the controls from that element. Save
 * validates the controls and writes them back as attributes. The action button runs one of four
 * device operations, and each calls Save first. Connection tests and image transfers run on
 * background threads, and every UI change they make goes back through Dispatcher.BeginInvoke. The
 * _ignore flag stops the select-device checkbox handlers from writing config while code, not the
 * user, changes the box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using HardwareLibrary;

using ZalraVex.Interface;
using ZalraVex.Interface.Properties;
using BritetecHAL;

using Messaging;
using Messaging.Messages;

namespace RentaLia
{
	/// <summary>
	/// Interaction logic for Mt30Control.xaml
	/// </summary>
	public partial class Mt30Control : UserControl, IMt30Control
	{

		# region Private Variables

		private readonly IEasyIntegrator _easyIntegrator;
		private readonly XmlElement _elem;
		private readonly XmlElement _pinpads;

		/// <summary>
		/// Starts true so that setting cbSelectDevice in the constructor does not fire
		/// UpdateSelectedDevice; it is cleared at the end of the constructor and briefly raised
		/// again whenever the box is changed in code.
		/// </summary>
		private bool _ignore = true;
		private const string DeviceName = "PAX MT30";

		private const string Comport = "Port";
		private const string SwipeTimeout = "SwipeTimeout";
		private const string SignatureTimeout = "SignatureTimeout";
		private const string RequestSignature = "RequestSignature";
		private const string ShowSignature = "ShowSignature";

		private const string Contactless = "Contactless";

		private const string BaudRate = "BaudRate";
		private const string Ip = "IP";
		private const string TcpPort = "TCPPort";
		private const string TCP = "TCP";
		private const string COM = "COM";
		private const string ComType = "CommType";
		private const string IsS300 = "IsS300";
		/// <summary>
		/// Used only when the stored TCP port is blank.
		/// </summary>
		private const string DefaultTcpPort = "10009";
		# endregion

		# region Constructor
		public Mt30Control(IEasyIntegrator easyIntegrator)
		{
			_easyIntegrator = easyIntegrator;
			InitializeComponent();
			// The panel keeps the _pinpads and _elem references for its whole life, so Save and
			// UpdateSelectedDevice write straight into the shared DocParams document.
			XmlElement devices = _easyIntegrator.DocParams.DocumentElement.GetElement("Devices");
			_pinpads = devices.GetElement("Pinpads");
			_elem = _pinpads.GetElement("MT30");
			// Checked only when SelectedDevice equals DeviceName exactly; Equals is
			// case-sensitive.
			cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
			List<string> comports = BRITETECSerialPort.GetPorts();
			foreach (string comport in comports)
			{
				cbPort.Items.Add(comport);
			}
			cbPort.Text = _elem.GetField(Comport);
			tbSwipeTimeout.Text = _elem.GetField(SwipeTimeout);
			tbIpAddress.Text = _elem.GetField(Ip);

			string temp = _elem.GetField(TcpPort);
			tbIpPort.Text = string.IsNullOrWhiteSpace(temp) ? DefaultTcpPort : temp;

			temp = _elem.GetField(ComType);
			// A blank value becomes COM, and anything other than exactly "COM" becomes TCP, so a
			// stored "com" loads as TCP.
			cbCommType.Text = string.IsNullOrWhiteSpace(temp)
				? COM
				: temp.Equals(COM) ? COM : TCP;

			// These fallbacks, 60 and 99, are the largest values Save accepts for the swipe and
			// signature timeouts.
			if (string.IsNullOrWhiteSpace(tbSwipeTimeout.Text)) tbSwipeTimeout.Text = "60";
			tbSignatureTimeout.Text = _elem.GetField(SignatureTimeout);
			cbBaudRate.Text = _elem.GetField(BaudRate);
			if (string.IsNullOrWhiteSpace(tbSignatureTimeout.Text)) tbSignatureTimeout.Text = "99";
			cbRequestSignature.IsChecked = _elem.GetBoolField(RequestSignature, true);
			cbShowSignature.IsChecked = _elem.GetBoolField(ShowSignature, true);
			cbContactless.IsChecked = _elem.GetBoolField(Contactless, false);
			cbS300.IsChecked = _elem.GetBoolField(IsS300, false);

			// From here on, checkbox events come from the user and are handled.
			_ignore = false;
		}
		#endregion

		# region Save Method

		/// <summary>
		/// Stops at the first failing check with an alert and returns false; no attribute is
		/// written unless every check passes. Index 1 is the serial choice and index 0 the network
		/// choice, the same mapping CbCommType_OnSelectionChanged uses. Any other index skips the
		/// connection checks.
		/// </summary>
		public bool Save()
		{
			if (!StaticMethods.PaxLogCheck()) return false;

			if (cbCommType.SelectedIndex == 1)
			{
				if (string.IsNullOrWhiteSpace(cbPort.Text))
				{
					MessageBus.Send(new ShowAlertMessage{Message = "Please select a port."});
					cbPort.Focus();
					return false;
				}
			}

			else if (cbCommType.SelectedIndex == 0)
			{
				if (string.IsNullOrWhiteSpace(tbIpAddress.Text))
				{
					MessageBus.Send(new ShowAlertMessage { Message = "Please specify an Ip Address." });
					tbIpAddress.Focus();
					return false;
				}

				if (string.IsNullOrWhiteSpace(tbIpPort.Text))
				{
					MessageBus.Send(new ShowAlertMessage { Message = "Please specify a TCP Port" });
					tbIpPort.Focus();
					return false;
				}
			}

			if (!tbSignatureTimeout.Text.IsNumeric())
			{
				MessageBus.Send(new ShowAlertMessage {Message = "Please enter a valid number for Signature Timeout."});
				return false;
			}

			// Accepted range is 1 to 99, so "0" and "100" are rejected and "99" is kept.
			int signatureTimeout = int.Parse(tbSignatureTimeout.Text);

			if (signatureTimeout < 1)
			{
				MessageBus.Send(new ShowAlertMessage {Message = "Signature timeout cannot be less than 1"});
				return false;
			}

			if(signatureTimeout > 99)
			{
				MessageBus.Send(new ShowAlertMessage {Message = "Signature timeout cannot be more than 99"});
				return false;
			}

			if (!tbSwipeTimeout.Text.IsNumeric())
			{
				MessageBus.Send(new ShowAlertMessage { Message = "Please enter a valid number for Swipe Timeout." });
				return false;
			}

			// Accepted range is 0 to 60, so "0" passes while "61" and "-1" are rejected.
			int swipeTimeout = int.Parse(tbSwipeTimeout.Text);

			if (swipeTimeout < 0)
			{
				MessageBus.Send(new ShowAlertMessage { Message = "Swipe timeout cannot be less than 0" });
				return false;
			}

			if (swipeTimeout > 60)
			{
				MessageBus.Send(new ShowAlertMessage { Message = "Swipe timeout cannot be more than 60" });
				return false;
			}



			// The port, IP and TCP port are all saved whatever the comm type, so switching types
			// later keeps the old values. Booleans are stored as "True" or "False".
			_elem.SetAttribute(Comport, cbPort.Text);
			_elem.SetAttribute(SwipeTimeout, tbSwipeTimeout.Text);
			_elem.SetAttribute(SignatureTimeout, tbSignatureTimeout.Text);
			_elem.SetAttribute(RequestSignature, cbRequestSignature.IsChecked.Value.ToString());
			_elem.SetAttribute(ShowSignature, cbShowSignature.IsChecked.Value.ToString());
			_elem.SetAttribute(Contactless, cbContactless.IsChecked.Value.ToString());
			_elem.SetAttribute(BaudRate, string.IsNullOrWhiteSpace(cbBaudRate.Text) ? "9600" : cbBaudRate.Text);
			// Saves the combo text, which the constructor maps back on the next load.
			_elem.SetAttribute(ComType, cbCommType.Text);
			_elem.SetAttribute(Ip, tbIpAddress.Text);
			_elem.SetAttribute(TcpPort, tbIpPort.Text);
			_elem.SetAttribute(IsS300, cbS300.IsChecked.Value.ToString());
			// Reloads the device so TheDevice uses the port that was just saved.
			SetDevice();
			return true;
		}
		# endregion

		public void Dispose()
		{
			// The dispatcher belongs to the window hosting this panel, so it is left running.
		}

		/// <summary>
		/// Disables the action button while a background thread checks the connection. The
		/// re-enable call comes after the catch, so the button returns even when CheckConnection
		/// throws.
		/// </summary>
		private void Test()
		{
			if (!Save()) return;
			try
			{
				SetDevice();
				btnStartProcess.IsEnabled = false;
				var testThread = new Thread(() => 
				{
					try
					{
						MessageBus.Send(new ShowAlertMessage { Message = _easyIntegrator.TheDevice.CheckConnection() ? "Success" : "Cannot connect to MT30" });
					}
					catch (Exception ex)
					{
						// ReSharper disable once LocalizableElement
						_easyIntegrator.Log.log($"Exception in Mt30Control.btnTest_Click - {ex.Message}", Verbosity.Info);
					}
					Dispatcher.BeginInvoke(new Action(() => btnStartProcess.IsEnabled = true));
				}){IsBackground = true};
				testThread.Start();
			}
			catch (Exception ex)
			{
				// ReSharper disable once LocalizableElement
				_easyIntegrator.Log.log($"Exception in Mt30Control.btnTest_Click - {ex.Message}", Verbosity.Info);
			}
		}

		private void cbSelectDevice_Checked(object sender, RoutedEventArgs e)
		{
			if (_ignore) return;
			UpdateSelectedDevice(DeviceName);
		}

		private void cbSelectDevice_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_ignore) return;
			UpdateSelectedDevice(string.Empty);
		}

		/// <summary>
		/// Both handlers run after the checkbox has already changed. If either check fails,
		/// flipping the box back restores its previous state, and _ignore stops that flip from
		/// re-entering this method.
		/// </summary>
		private void UpdateSelectedDevice(string value)
		{
			if (!StaticMethods.PaxLogCheck())
			{
				_ignore = true;
				cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
				_ignore = false;
				return;
			}

			if (!SecurityHelper.CheckSecurity(_easyIntegrator))
			{
				_ignore = true;
				cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
				_ignore = false;
				return;
			}

			// Writes the choice and then tells MessageBus subscribers that the selected device
			// changed.
			_pinpads.SetAttribute("SelectedDevice", value);
			MessageBus.Send(new DeviceSelected());
		}

		/// <summary>
		/// Re-reads SelectedDevice into the checkbox without triggering the Checked or Unchecked
		/// handlers.
		/// </summary>
		public void UpdateSelectedDeviceState()
		{
			_ignore = true;
			cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
			_ignore = false;
		}

		private void CbCommType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Index 1 shows only the COM port panel; any other index, including none, shows the IP
			// and TCP panels.
			if (cbCommType.SelectedIndex == 1)
			{
				stpTcpPort.Visibility = stpIpAddress.Visibility = Visibility.Collapsed;
				stpComPort.Visibility = Visibility.Visible;
			}
			else
			{
				stpTcpPort.Visibility = stpIpAddress.Visibility = Visibility.Visible;
				stpComPort.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Unlike Test, the reboot call runs on the UI thread, so the panel waits until it returns.
		/// </summary>
		private void Reboot()
		{
			if (!Save()) return;
			try
			{
				SetDevice();
				MessageBus.Send(new ShowAlertMessage { Message = _easyIntegrator.TheDevice.Reboot() ? "Success" : "Unable to Reboot device" });
			}
			catch (Exception ex)
			{
				// ReSharper disable once LocalizableElement
				_easyIntegrator.Log.log($"Exception in Mt30Control.btnReboot_click - {ex.Message}", Verbosity.Info);
			}
		}

		private void UploadImage()
		{
			if (!Save()) return;
			SetDevice();
			var ofd = new Microsoft.Win32.OpenFileDialog { Filter = "Bitmap files (*.bmp)|*.bmp" };
			bool? result = ofd.ShowDialog();
			// Returns only on an explicit false, such as a cancelled dialog; a null result falls
			// through to the empty file name check.
			if (result.HasValue && !result.Value) return;
			if (string.IsNullOrWhiteSpace(ofd.FileName))
			{
				MessageBus.Send(new ShowAlertMessage{Message = "Please select file to upload."});
				return;
			}
			UploadImage(ofd.FileName, true);
		}

		/// <summary>
		/// deleteFirst is false when DownloadImage calls this, because its downloaded bitmap lives
		/// in the same temp folder. Both .zip files are sent in order, and the second is sent only
		/// if the first succeeds.
		/// </summary>
		private void UploadImage(string filePath, bool deleteFirst)
		{

			if (!File.Exists(filePath))
			{
				MessageBus.Send(new ShowAlertMessage { Message = "File not found." });
				return;
			}

			// DownloadImage builds the same folder path, so the two operations share one temp
			// location.
			string tempStoragePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\GalriNex\\EIServer\\Mt30Resources\\";

			var uploadThread = new Thread(() =>
			{
				var updContent = new ControlHelpers.UpdateContent(ControlHelpers.UpdateContentControl);
				var updVisibility = new ControlHelpers.UpdateVisibility(ControlHelpers.UpdateControlVisibility);
				Dispatcher.BeginInvoke(updContent, lblStatus, "Please Wait");
				Dispatcher.BeginInvoke(updVisibility, btnStartProcess, Visibility.Hidden);
				try
				{
					// validate image;
					using (var image = (Bitmap)System.Drawing.Image.FromFile(filePath))
					{
						// && binds tighter than ||, so width must be 480 or 240 and height must be
						// 272 or 200 on their own. 480x272 and 240x200 pass, and so do 480x200 and
						// 240x272; 300x272 fails.
						if (image.Width != 480 && image.Width != 240 || image.Height != 272 && image.Height != 200)
						{
							MessageBus.Send(new ShowAlertMessage { Message = "Unexpected image dimensions. Expected: 480x272px or 240x200px" });
							// A return here still runs the finally block, which clears the temp
							// folder and restores the status label and button.
							return;
						}

						if (image.PixelFormat != PixelFormat.Format24bppRgb)
						{
							MessageBus.Send(new ShowAlertMessage { Message = "Unexpected pixel depth. Expected: 24" });
							return;
						}
					}
					// Clearing the folder first stops File.Copy, which does not overwrite, from
					// failing on .r files left from an earlier run.
					if (Directory.Exists(tempStoragePath) & deleteFirst) Directory.Delete(tempStoragePath, true);
					Directory.CreateDirectory(tempStoragePath);
					string filePath0 = $"{tempStoragePath}mt30_ad0.r";
					string filePath1 = $"{tempStoragePath}mt30_ad1.r";
					// The same bitmap is copied under two names, mt30_ad0.r and mt30_ad1.r, and
					// each copy is zipped and sent separately.
					File.Copy(filePath, filePath0);
					File.Copy(filePath, filePath1);
					string zipFile0 = $"{tempStoragePath}mt30_ad0.zip";
					string zipFile1 = $"{tempStoragePath}mt30_ad1.zip";
					StaticMethods.CreateZipFile(zipFile0, filePath0);
					StaticMethods.CreateZipFile(zipFile1, filePath1);
					bool success = _easyIntegrator.TheDevice.UpdateImage(zipFile0);
					if(!success)
					{
						MessageBus.Send(new ShowAlertMessage { Message = "Unable to update image" });
						return;
					}
					success = _easyIntegrator.TheDevice.UpdateImage(zipFile1);
					MessageBus.Send(new ShowAlertMessage { Message = success ? "Success" : "Unable to update image" });
				}
				catch (Exception ex)
				{
					MessageBus.Send(new LogMessage { Text = $"Exception in MT30Control.btnUploadImage_Click - {ex.Message}" });
				}
				finally
				{
					// clean up temp images.
					if (Directory.Exists(tempStoragePath)) Directory.Delete(tempStoragePath, true);
					Dispatcher.BeginInvoke(updContent, lblStatus, string.Empty);
					Dispatcher.BeginInvoke(updVisibility, btnStartProcess, Visibility.Visible);
				}
			}){IsBackground = true};
			uploadThread.Start();

		}

		/// <summary>
		/// Requires a LocationId. A background thread fetches the image and saves it as
		/// mt30_ad0.bmp, then hands it to UploadImage, which starts its own thread.
		/// </summary>
		private void DownloadImage()
		{
			if (!Save()) return;
			SetDevice();

			if (string.IsNullOrWhiteSpace(_easyIntegrator.ConfigFields.LocationId))
			{
				MessageBus.Send(new ShowAlertMessage{Message = "LocationID required for image download."});
				return;
			}

			var downloadThread = new Thread(() => 
			{
				var updContent = new ControlHelpers.UpdateContent(ControlHelpers.UpdateContentControl);
				var updVisibility = new ControlHelpers.UpdateVisibility(ControlHelpers.UpdateControlVisibility);
				Dispatcher.BeginInvoke(updContent, lblStatus, "Please Wait");
				Dispatcher.BeginInvoke(updVisibility, btnStartProcess, Visibility.Hidden);
				// download image to temp storage then call into upload method.
				string tempStoragePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\GalriNex\\EIServer\\Mt30Resources\\";
				string imageFile = $"{tempStoragePath}mt30_ad0.bmp";
				try
				{
					using (System.Drawing.Image image = VtsUpdate.GetMt30Image(_easyIntegrator.ConfigFields.LocationId, Resource.MT30S, _easyIntegrator.CommunicationFields.ReportingEndpoint))
					{
						// Every early exit on this thread restores the status label and button
						// itself, because there is no finally block here.
						if (image == null)
						{
							MessageBus.Send(new ShowAlertMessage { Message = "No image to download." });
							Dispatcher.BeginInvoke(updContent, lblStatus, string.Empty);
							Dispatcher.BeginInvoke(updVisibility, btnStartProcess, Visibility.Visible);
							return;
						}
						if(!Directory.Exists(tempStoragePath)) Directory.CreateDirectory(tempStoragePath);
						image.Save(imageFile);
					}
				}
				catch (Exception ex)
				{
					MessageBus.Send(new LogMessage { Text = $"Exception in MT30Control.btnDownloadImage_Click - {ex.Message}" });
					Dispatcher.BeginInvoke(updContent, lblStatus, string.Empty);
					Dispatcher.BeginInvoke(updVisibility, btnStartProcess, Visibility.Visible);
					return;
				}
				// Runs after the using block has disposed the image, and only when the save
				// succeeded. UploadImage then checks the file's size and pixel format like any
				// user-chosen file.
				UploadImage(imageFile, false);
			}){IsBackground = true};
			downloadThread.Start();
		}

		private void btnStartProcess_Click(object sender, RoutedEventArgs e)
		{
			// Indices 0 to 3 map to test, reboot, upload and download; any other selection does
			// nothing.
			switch (cbActions.SelectedIndex)
			{
				case 0:
					Test();
					break;
				case 1:
					Reboot();
					break;
				case 2:
					UploadImage();
					break;
				case 3:
					DownloadImage();
					break;
			}
		}

		private void SetDevice()
		{
			// Replaces TheDevice on every call by loading the implementation by assembly and type
			// name. The port comes from cbPort.Text even when TCP is selected.
			_easyIntegrator.TheDevice = BritetecHal.LoadAssembly<IDevice>(_easyIntegrator, "ZalraVex.Mt30.dll", "ZalraVex.Mt30.Mt30");
			_easyIntegrator.TheDevice.SetPort(cbPort.Text  );
		}

	}
}
