/*
 * Wraps one file entry for display in a transfer list, reading its name, date, type and size from
 * the wrapped item on every access. Equality and hashing are delegated to the wrapped item, so two
 * wrappers around equal items count as the same entry.
 */
using System;

namespace IRwin.ViewModel
{
    class TransferFileViewModel : ViewModelBase
    {
        public Model.IRwinFileDetails BaseItem { get; }
        public MainViewModel MainViewModel { get; }
        public string FileName => GetFileName();
        public DateTime? CreationTime => BaseItem.CreationTime;
        public Model.FileType FileType => BaseItem.Type;
        public string Size => GetFileSize();

        public TransferFileViewModel(Model.IRwinFileDetails baseItem, MainViewModel mainViewModel)
        {
            BaseItem = baseItem;
            MainViewModel = mainViewModel;
        }

        /// <summary>
        /// Any object that is not a TransferFileViewModel, null included, is unequal. Otherwise the
        /// wrapped items decide the result, which keeps this consistent with GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is TransferFileViewModel)) return false;

            TransferFileViewModel other = (TransferFileViewModel)obj;
            return BaseItem.Equals(other.BaseItem);
        }

        public override int GetHashCode()
        {
            return BaseItem.GetHashCode();
        }

        private string GetFileName()
        {
            return BaseItem.FileName;
        }

        private string GetFileSize()
        {
            // A size of -1 marks an unknown size and shows the localized text instead. For
            // example, a size of 2048 is shown as the number followed by the localized unit.
            if (BaseItem.Size == -1)
                return Properties.strings.fb_filesize_unknown;
            return $"{BaseItem.Size} {Properties.strings.fb_filesize_unit}";
        }
    }
}
