/*
 * Implements the application's file, folder and question dialogs. Each selection method shows a
 * modal dialog and returns true with the chosen path in its out parameter. It returns false with
 * null when the user cancels or the chosen name fails an extension check. Overloads without a
 * start folder pass an empty string, and AskYesNo and Confirm differ only in their icon.
 */
using System.Windows;
using System.Windows.Forms;

namespace IRwin.Views.Services
{
    public class DialogService : AbstractErrorDialogService, IDialogService
    {
        public bool SelectCsvFile(out string file)
        {
            return SelectCsvFile(out file, string.Empty);
        }

        public bool SelectCsvFile(out string file, string startFolder)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = startFolder,
                Filter = Tools.FileUtil.CsvFilter,
                Title = Properties.strings.dlg_select_irwin_log_file
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();
            // Read even on cancel, but the check below discards it unless the dialog returned
            // true.
            string fileName = dialog.FileName;

            // Process open file dialog box results
            if (result == true && Tools.FileUtil.IsFileOf(fileName, Tools.FileUtil.CsvExt))
            {
                file = fileName;
                return true;
            }

            file = null;
            return false;
        }

        /// <summary>
        /// fileTypeIndex is in and out: it sets the dialog's initial filter and returns the filter
        /// the user had selected.
        /// </summary>
        public bool SelectIRwinFile(out string file, string startFolder, ref int fileTypeIndex)
        {
            // Three entries give the 1-based filter indexes: 1 CSV, 2 ZIP, 3 log/dat. Case
            // variants are listed one by one, e.g. .LOG.txt.
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = startFolder,
                Filter = Tools.FileUtil.IRwinFilter,
                FilterIndex = fileTypeIndex,
                Title = Properties.strings.dlg_select_file
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();
            // Copied back before the result check, so the caller gets the filter index even when
            // the user cancels.
            fileTypeIndex = dialog.FilterIndex;
            string fileName = dialog.FileName;

            // Process open file dialog box results
            if (result == true && (Tools.FileUtil.IsCsvFile(fileName) ||
                                        Tools.FileUtil.IsIRwinFile(fileName) ||
                                        Tools.FileUtil.IsPackedIRwinFile(fileName)))
            {
                file = fileName;
                return true;
            }

            file = null;
            return false;
        }

        public bool SelectFolder(out string folder)
        {
            return SelectFolder(out folder, string.Empty);
        }

        public bool SelectFolder(out string folder, string startFolder)
        {
            // The Windows Forms folder browser is disposable, hence the using block, and it
            // reports a Forms DialogResult rather than a nullable bool.
            using (var dialog = new FolderBrowserDialog
            {
                Description = Properties.strings.dlg_select_folder,
                SelectedPath = startFolder
            })
            {
                // Only OK counts as a selection, and every other result returns false.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    folder = dialog.SelectedPath;
                    return true;
                }

                folder = null;
                return false;
            }
        }

        public bool SelectImageFile(out string image)
        {
            return SelectImageFile(out image, string.Empty);
        }

        public bool SelectImageFile(out string image, string startFolder)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
            {
                InitialDirectory = startFolder,
                Filter = Tools.FileUtil.ImageFilter,
                Title = Properties.strings.dlg_choose_icon
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();
            string fileName = dialog.FileName;

            // Process open file dialog box results
            if (result == true && Tools.FileUtil.IsFileOf(fileName, Tools.FileUtil.JpgExt, Tools.FileUtil.JpegExt, Tools.FileUtil.PngExt))
            {
                image = fileName;
                return true;
            }

            image = null;
            return false;
        }

        public bool AskYesNo(string title, string message)
        {
            // Any result other than Yes maps to false.
            switch (System.Windows.MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                case MessageBoxResult.Yes:
                    return true;
                default:
                    return false;
            }
        }

        public bool Confirm(string title, string message)
        {
            // Same mapping as AskYesNo, but with a warning icon.
            switch (System.Windows.MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning))
            {
                case MessageBoxResult.Yes:
                    return true;
                default:
                    return false;

            }
        }
    }
}
