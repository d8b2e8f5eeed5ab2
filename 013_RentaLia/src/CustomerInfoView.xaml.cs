/*
 * Keeps the injected view model for its whole lifetime and makes it the data context before the
 * XAML loads, so bindings resolve against it from the start; Dispose passes disposal on to that
 * view model.
 */
using System.Windows;
using System.Windows.Controls;
using RentaLia.Interfaces;
using GalaSoft.MvvmLight.Command;
using Messaging = Messaging;
using WindowsHelper = ZalraVex.Interface.WindowsHelper;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for CustomerInfoView.xaml
    /// </summary>
    public partial class CustomerInfoView : ICustomerInfoView
    {
        public ICustomerInfoViewModel ViewModel { get; private set; }
        
        public CustomerInfoView(ICustomerInfoViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = ViewModel;

            InitializeComponent();
        }

        public void Dispose()
        {
            ViewModel.Dispose();
        }
    }
}
