using System.Windows;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for BritetecDialogShowAllSettings.xaml: a window whose header and text box
    /// the PAX "Get All Settings" action fills while it reads each terminal variable.
    /// </summary>
    public partial class BritetecDialogShowAllSettings : Window
    {
        public BritetecDialogShowAllSettings()
        {
            InitializeComponent();
            // Starts empty; the caller appends paragraphs.
            ShowAllSettingsRTB.Document.Blocks.Clear();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
