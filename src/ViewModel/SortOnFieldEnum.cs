/*
 * Lists three sort keys: file name, creation, and size.
 */
namespace IRwin.ViewModel
{
    public enum SortOnFieldEnum
    {
        FileName,
        Creation,
        Size
    }
}
