/*
 * Holds the state for a map PDF dialog: a free-text comment limited to a length the caller gives,
 * and an optional icon image path. Every change to the icon is written straight to the persisted
 * settings, and the constructor restores the last icon only if that file still exists. Icons are
 * picked through a dialog service that the view passes as the command parameter.
 */
using IRwin.Models;
using IRwin.Tools;
using IRwin.Views.Services;
using System.IO;

namespace IRwin.ViewModel
{
    class CreateMapPdfViewModel : ViewModelBase
    {
        private string comment = string.Empty;
        /// <summary>
        /// Path of the chosen icon image, or null when no icon is chosen.
        /// </summary>
        private string selectedIcon;

        public string Comment
        {
            get { return comment; }
            set
            {
                if (value != comment)
                {
                    comment = value;
                    RaisePropertyChanged("Comment");
                }
            }
        }

        /// <summary>
        /// 250 is only the initializer, because the constructor overwrites it with the caller's
        /// limit.
        /// </summary>
        public int CharacterLimit { get; } = 250;

        public string SelectedIcon
        {
            get { return selectedIcon; }
            set
            {
                if (value != selectedIcon)
                {
                    selectedIcon = value;
                    // Saved before the change notification, so the settings hold the new path,
                    // including null after clearing.
                    SettingsModel.Default.LastUsedMapIcon = value;
                    RaisePropertyChanged("SelectedIcon");
                }
            }
        }

        private IExtendedCommand clearIconCommand;
        public IExtendedCommand ClearIconCommand
        {
            get
            {
                // Created lazily once and then cached. The command can run only while an icon is
                // chosen, and clearing stores null as the last used icon as well.
                return clearIconCommand ?? (clearIconCommand = new ExtendedCommand<object>(() => SelectedIcon = null, () => SelectedIcon != null));
            }
        }

        private IExtendedCommand selectIconCommand;
        public IExtendedCommand SelectIconCommand
        {
            get
            {
                // The command parameter must be the dialog service, since SelectIcon calls it
                // directly.
                return selectIconCommand ?? (selectIconCommand = new ExtendedCommand<IDialogService>(dialogService => SelectIcon(dialogService)));
            }
        }

        public CreateMapPdfViewModel(int characterLimit)
        {
            CharacterLimit = characterLimit;
            // A stored path whose file no longer exists leaves the selection empty.
            if (FileUtil.FileExist(SettingsModel.Default.LastUsedMapIcon))
            {
                SelectedIcon = SettingsModel.Default.LastUsedMapIcon;
            }
        }

        private void SelectIcon(IDialogService dialogService)
        {
            // Starts browsing in the folder of the last used icon, or with an empty start folder
            // when no icon path is stored.
            if (dialogService.SelectImageFile(out string image, SettingsModel.Default.LastUsedMapIcon == string.Empty ? "" : Path.GetDirectoryName(SettingsModel.Default.LastUsedMapIcon)))
            {
                // Even after the dialog's own extension check, the file must also be readable and
                // an image before it is accepted.
                if (FileUtil.CanReadFile(image) && FileUtil.IsImageFile(image))
                {
                    SelectedIcon = image;
                }
                else
                {
                    dialogService.ShowError(Properties.strings.dlg_header_error, Properties.strings.error_file_type_not_supported);
                }
            }
        }
    }
}
