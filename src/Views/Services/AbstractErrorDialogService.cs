/*
 * Base for dialog services that shows error and warning message boxes with one OK button. Callers
 * pass the title first, while MessageBox.Show takes the message first.
 */
using System.Windows;

namespace IRwin.Views.Services
{
    public abstract class AbstractErrorDialogService : IErrorDialogService
    {
        public void ShowError(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowWarning(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
