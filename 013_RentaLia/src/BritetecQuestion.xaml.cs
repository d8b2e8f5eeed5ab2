using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using ZalraVex.Interface;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for BritetecQuestion.xaml: a Yes/No question. ShowDialog returns true for
    /// Yes and false for No or when the window is closed.
    /// </summary>
    public partial class BritetecQuestion : Window, IBritetecQuestion
    {
        public BritetecQuestion()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the text, title and icon; noAsDefaultButton makes No the button Enter presses.
        /// </summary>
        public void SetParams(string message, string title, MessageBoxIcon icon, bool noAsDefaultButton)
        {
            tbMessage.Text = message;
            Title = title;
            imgIcon.Source = new BitmapImage(new Uri(IconPath(icon), UriKind.Relative));
            btnYes.IsDefault = !noAsDefaultButton;
            btnNo.IsDefault = noAsDefaultButton;
            (noAsDefaultButton ? btnNo : btnYes).Focus();
        }

        private static string IconPath(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Warning:
                case MessageBoxIcon.Error:
                    return "Images/Exclamation_Icon.png";
                case MessageBoxIcon.Information:
                    return "Images/Blue_Info_Icon.png";
                default:
                    return "Images/Choice_Icon.png";
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e) => DialogResult = true;

        private void btnNo_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
