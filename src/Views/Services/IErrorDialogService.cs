/*
 * Shared error and warning contract, each taking a title and message, inherited by the comment,
 * device-setting, dialog and filter services.
 */
namespace IRwin.Views.Services
{
    public interface IErrorDialogService
    {
        void ShowError(string title, string message);
        void ShowWarning(string title, string message);
    }
}
