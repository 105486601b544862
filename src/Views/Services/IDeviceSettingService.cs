/*
 * Adds to error dialogs an Open call for a communicator model and instance, and a check on whether
 * settings can be updated.
 */
using IRwin.Models.IrwinCommunication;

namespace IRwin.Views.Services
{
    /// <summary>
    /// The four outcomes an Open call can report.
    /// </summary>
    public enum DeviceSettingServiceResult { Success, Fail, Cancel, Invalid }
    public interface IDeviceSettingService : IErrorDialogService
    {
        DeviceSettingServiceResult Open(IrwinCommunicatorModel irwinCommunicatorModel, IIrwinInstance instance);
        bool CanUpdateSettings(IrwinCommunicatorModel irwinCommunicatorModel, IIrwinInstance instance);
    }
}
