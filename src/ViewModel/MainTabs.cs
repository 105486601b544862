/*
 * Names the three main tabs: stream, file and map items.
 */
namespace IRwin.ViewModel
{
    public enum MainTabs
    {
        StreamTabItem,
        FileTabItem,
        MapTabItem
    }
}
