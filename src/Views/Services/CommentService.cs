using System.Windows;

namespace IRwin.Views.Services
{
    public sealed class CommentService : AbstractErrorDialogService, ICommentService
    {
        /// <summary>
        /// True only when Create closed the window, with the comment as entered (empty when none
        /// was typed); any other close gives false and a null comment. The icon chosen in the
        /// window is kept in the settings (LastUsedMapIcon).
        /// </summary>
        public bool AskForComment(int characterLimit, out string comment)
        {
            // Configure the dialog to be displayed
            CreateMapPdfWindow dialog = new CreateMapPdfWindow(characterLimit)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // Open the dialog box modally
            bool? result = dialog.ShowDialog();

            // Process data entered by user if any
            comment = result == true ? dialog.Comment : null;
            return result == true;
        }
    }
}
