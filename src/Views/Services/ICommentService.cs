/*
 * Adds a comment prompt to error and warning dialogs, taking a character limit and returning text
 * through an out parameter.
 */
namespace IRwin.Views.Services
{
    public interface ICommentService : IErrorDialogService
    {
        bool AskForComment(int characterLimit, out string comment);
    }
}
