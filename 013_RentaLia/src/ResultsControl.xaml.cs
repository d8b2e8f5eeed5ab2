/*
 * A WPF results view that takes its view model through the constructor, binds to it and passes
 * disposal on to it.
 */
using System.Windows.Controls;
using RentaLia.Interfaces;
using JetBrains.Annotations;

namespace RentaLia
{
    /// <summary>
    ///     Interaction logic for ResultsControl.xaml
    /// </summary>
    public partial class ResultsControl : UserControl, IResultsView
    {
        [NotNull]
        public IResultsViewModel ViewModel { get; set; }

        public ResultsControl([NotNull] IResultsViewModel viewModel)
        {
            ViewModel = viewModel;
            // The data context is set before InitializeComponent, so the XAML bindings find the
            // view model as soon as they are created.
            DataContext = ViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Disposing the control disposes the view model it was given.
        /// </summary>
        public void Dispose() => ViewModel.Dispose();
    }
}
