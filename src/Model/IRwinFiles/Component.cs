/*
 * Selects between Main and LogData; they carry no explicit values, so they are 0 and 1.
 */
namespace IRwin.Model.IRwinFiles
{
    public enum Component
    {
        Main,
        LogData
    }
}
