/*
 * Dialog that has the user type a new password twice and rates its strength while they type. When
 * both entries match, Save writes the password and a hash derived from it into the integrator's
 * config fields, then closes with a true DialogResult. The integrator is resolved from the
 * container before InitializeComponent runs. A Shutdown message sends CancelTransaction and then
 * closes the window. Cancel closes with a false result, and Enter moves focus to the confirm box
 * or triggers Save.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZalraVex.Interface;
using HardwareLibrary;
using IOC;
using Messaging;
using Messaging.Messages;

namespace RentaLia
{
    public partial class SetupNewPassword
    {
        private readonly IEasyIntegrator _easyIntegrator;
        /// <summary>
        /// Shared red brush used for the Weak rating, while the other two ratings create a new
        /// brush on each key press.
        /// </summary>
        private readonly SolidColorBrush _redBrush = new SolidColorBrush(Colors.Red);

        public SetupNewPassword()
        {
            _easyIntegrator = Kernel.Container.GetInstance<IEasyIntegrator>();
            InitializeComponent();
            tbPassword.Focus();

            // Close must run on the window's own thread, so a handler called from another thread
            // queues it with BeginInvoke instead of calling it directly.
            MessageBus.Receive<Shutdown>(this, _ =>
            {
                MessageBus.Send(new CancelTransaction());

                if (!Dispatcher.CheckAccess())
                    Dispatcher.BeginInvoke((Action) Close);
                else
                    Close();
            });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // String Equals compares ordinally, so case matters; a mismatch clears both boxes so
            // the user must retype both.
            if (!tbPassword.Password.Equals(tbConfirmPassword.Password))
            {
                MessageBus.Send(new ShowAlertMessage
                {
                    Message = "Passwords do not match."
                });
                tbPassword.Clear();
                tbConfirmPassword.Clear();
                tbPassword.Focus();
            }
            else
            {
                _easyIntegrator.ConfigFields.security = tbPassword.Password;
                // The hash input joins securityVersion, the newly assigned security and
                // EncryptedSwipe in that order, so security has to be set first.
                _easyIntegrator.ConfigFields.hash =
                    HardwareLibrary.BritetecHatzpana.britetecHash(
                        _easyIntegrator.ConfigFields.securityVersion + _easyIntegrator.ConfigFields.security + _easyIntegrator.ConfigFields.EncryptedSwipe);
                DialogResult = true;
                Close();
            }
        }

        private void TbPassword_OnKeyDown(object sender, KeyEventArgs e)
        {
            // As a KeyDown handler it reads Password before the pressed key's character is added,
            // so the rating trails the newest keystroke by one.
            lblPasswordStrength.Visibility = tbPassword.Password.Length > 0 ? Visibility.Visible : Visibility.Hidden;
            // The digit and special-character checks only run once the length reaches six, so
            // anything shorter is always Weak; six or more is Strong, and Very Strong needs both
            // checks to pass.
            var isLongEnough = tbPassword.Password.Length >= 6;
            var hasDigit = isLongEnough && tbPassword.Password.ContainsDigits();
            var hasSpecialCharacter = isLongEnough && tbPassword.Password.ContainsSpecialCharacters();

            if (hasDigit & hasSpecialCharacter) SetStrength(new SolidColorBrush(Colors.Green), "Very Strong");
            else if (isLongEnough) SetStrength(new SolidColorBrush(Colors.Yellow), "Strong");
            else SetStrength(_redBrush, "Weak");

            if (e.Key == Key.Return) tbConfirmPassword.Focus();
        }

        private void SetStrength(Brush brush, string content)
        {
            lblPasswordStrength.Foreground = brush;
            lblPasswordStrength.Content = content;
        }

        private void TbConfirmPassword_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Calls the Save handler with null sender and args, which is fine because
            // btnSave_Click uses neither.
            if (e.Key == Key.Return) btnSave_Click(null, null);
        }

        private void SetupNewPassword_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, so the button is checked first.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }
    }
}
