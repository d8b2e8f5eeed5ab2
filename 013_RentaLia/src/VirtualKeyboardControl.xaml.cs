using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RentaLia.Interfaces;
using RentaLia.ViewModels;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for VirtualKeyboardControl.xaml: the on-screen keyboard. The keys bind to
    /// their own VirtualKeyboardModel; the control itself follows the hosting screen's view model and
    /// shows only while the configuration allows the keyboard, the screen asks for it and the user
    /// has it toggled on.
    /// </summary>
    public partial class VirtualKeyboardControl : UserControl
    {
        private INotifyPropertyChanged _screen;

        public VirtualKeyboardControl()
        {
            InitializeComponent();
            Keys.DataContext = new VirtualKeyboardModel();
            Visibility = Visibility.Collapsed;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_screen != null) _screen.PropertyChanged -= OnScreenPropertyChanged;
            _screen = e.NewValue as INotifyPropertyChanged;
            if (_screen != null) _screen.PropertyChanged += OnScreenPropertyChanged;
            UpdateVisibility();
        }

        private void OnScreenPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Dispatcher.CheckAccess()) UpdateVisibility();
            else Dispatcher.BeginInvoke((System.Action)UpdateVisibility);
        }

        private void UpdateVisibility()
        {
            Visibility = DataContext is IBritetecScreenViewModel screen
                         && screen.AllowVirtualKeyboard && screen.ShowVirtualKeyboard && screen.VirtualKeyboardToggled
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
