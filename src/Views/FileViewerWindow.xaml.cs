using IRwin.ViewModel;
using System.Windows;

namespace IRwin.Views
{
    public partial class FileViewerWindow : Window
    {
        internal FileViewerWindow(FileViewerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The view model titles the generated columns and hides those the file does not use.
            RowsGrid.AutoGeneratingColumn += viewModel.DataGridAutoColumn;
        }
    }
}
