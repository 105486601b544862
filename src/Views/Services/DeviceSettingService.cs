/*
 * Opens the device setting dialog centered on the main window and returns its result, or Cancel
 * when ShowDialog does not return true. CanUpdateSettings lets callers decide whether to offer the
 * dialog at all: the instance must be connected and the communicator's version must be in the
 * range the view model supports.
 */
using System;

namespace IRwin.Views.Services
{
    public sealed class DeviceSettingService : AbstractErrorDialogService, IDeviceSettingService
    {
        public DeviceSettingServiceResult Open(Models.IrwinCommunication.IrwinCommunicatorModel irwinCommunicatorModel, Models.IrwinCommunication.IIrwinInstance instance)
        {
            // Configure the dialog to be displayed
            DeviceSettingServiceWindow dialog = new DeviceSettingServiceWindow(irwinCommunicatorModel, instance)
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };

            // Open the dialog box modally 
            bool? result = dialog.ShowDialog();

            // Process data entered by user if any
            if (result == true)
            {
                // The window sets DialogResult to true only in its apply handler, so this is the
                // view model's Success, Fail or Invalid.
                return dialog.Result;
            }

            return DeviceSettingServiceResult.Cancel;
        }

        public bool CanUpdateSettings(Models.IrwinCommunication.IrwinCommunicatorModel irwinCommunicatorModel, Models.IrwinCommunication.IIrwinInstance instance)
        {
            return instance.IsConnected && ViewModel.DeviceSettingServiceViewModel.SupportsVersion(irwinCommunicatorModel.Version);
        }
    }

}
