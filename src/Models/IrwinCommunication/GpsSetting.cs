/*
 * GPS setting accepted by IIrwinInstance.SetGpsSetting: None, NormalWalk or SlowWalk.
 */
namespace IRwin.Models.IrwinCommunication
{
    public enum GpsSetting
    {
        None,
        NormalWalk,
        SlowWalk
    }
}
