/*
 * Declares CSV, IRwin, folder and image pickers that return the chosen path through out
 * parameters, plus yes/no and confirm prompts, on top of error dialogs.
 */
namespace IRwin.Views.Services
{
    public interface IDialogService : IErrorDialogService
    {
        bool SelectCsvFile(out string file);
        bool SelectCsvFile(out string file, string startFolder);
        /// <summary>
        /// Because fileTypeIndex is passed by ref, the implementation can both read and overwrite
        /// the caller's value.
        /// </summary>
        bool SelectIRwinFile(out string file, string startFolder, ref int fileTypeIndex);
        bool SelectFolder(out string folder);
        bool SelectFolder(out string folder, string startFolder);
        bool SelectImageFile(out string image);
        bool SelectImageFile(out string image, string startFolder);

        bool AskYesNo(string title, string message);
        bool Confirm(string title, string message);
    }
}
