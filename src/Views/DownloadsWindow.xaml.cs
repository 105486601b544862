/*
 * Shows downloads bound to a DownloadsViewModel, which receives a close callback so the view model
 * can close this window itself.
 */
using IRwin.ViewModel;
using System.Windows;

namespace IRwin.Views
{
    public partial class DownloadsWindow : Window
    {
        internal DownloadsWindow() : this(new DownloadsViewModel())
        {
        }

        internal DownloadsWindow(DownloadsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.CloseAction = () => Close();
        }
    }
}
