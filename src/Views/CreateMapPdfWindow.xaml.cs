/*
 * Modal dialog asking for a comment under a character limit; the view model holds the text, and
 * Create ends the dialog with true so the caller can read Comment.
 */
using IRwin.ViewModel;
using System.Windows;

namespace IRwin.Views
{
    public partial class CreateMapPdfWindow
    {
        private readonly CreateMapPdfViewModel viewModel;

        public CreateMapPdfWindow(int characterLimit)
        {
            InitializeComponent();

            viewModel = new CreateMapPdfViewModel(characterLimit);
            DataContext = viewModel;
        }

        public string Comment => viewModel.Comment;

        private void Create(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // true.
            DialogResult = true;
        }
    }
}
