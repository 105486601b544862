/*
 * Backs a dialog that writes a GPS setting to a connected instrument. The user picks a setting
 * through one command, and the update command is enabled only while the communicator is in standby
 * and the setting is not None. Running the update reads the instrument's version, stores Success,
 * Fail or Invalid in Result, and then raises ApplyEventHandler so the owning window can read
 * Result and close. SupportsVersion is static so callers can check a version without building this
 * view model.
 */
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using IRwin.Models.IrwinCommunication;
using IRwin.Tools;
using System;

namespace IRwin.ViewModel
{
    internal class DeviceSettingServiceViewModel : ViewModelBase
    {
        /// <summary>
        /// Inclusive bounds used by SupportsVersion, and versions outside them produce the Invalid
        /// result.
        /// </summary>
        private static readonly IRwinVersion MinSupportedVersion = IRwinVersion.V_3_01_01;
        private static readonly IRwinVersion MaxSupportedVersion = IRwinVersion.V_4_05_99;

        private readonly Models.IrwinCommunication.IrwinCommunicatorModel irwinCommunicatorModel;
        private readonly IIrwinInstance instance;

        public event EventHandler<BoolEventArgs> ApplyEventHandler;

        private GpsSetting selectedGpsSetting;

        public GpsSetting SelectedGpsSetting
        {
            get { return selectedGpsSetting; }
            set
            {
                if (value != selectedGpsSetting)
                {
                    selectedGpsSetting = value;
                    RaisePropertyChanged("SelectedGpsSetting");
                }
            }
        }

        /// <summary>
        /// Stays null until UpdateDeviceSetting finishes, and the window reads it in its apply
        /// handler.
        /// </summary>
        public Views.Services.DeviceSettingServiceResult? Result;

        #region ICommand implementations

        private IExtendedCommand selectGpsSettingCommand;
        public IExtendedCommand SelectGpsSettingCommand
        {
            get
            {
                // The command parameter is the GpsSetting to select.
                return selectGpsSettingCommand ?? (selectGpsSettingCommand = new ExtendedCommand<GpsSetting>(SelectGpsSetting));
            }
        }

        private IExtendedCommand updateDeviceSettingCommand;

        public IExtendedCommand UpdateDeviceSettingCommand
        {
            get
            {
                return updateDeviceSettingCommand ?? (updateDeviceSettingCommand = new ExtendedCommand<object>(UpdateDeviceSetting, CanUpdateDeviceSetting));
            }
        }

        #endregion ICommand implementations

        private void SelectGpsSetting(GpsSetting gpsSetting)
        {
            SelectedGpsSetting = gpsSetting;
        }

        private bool CanUpdateDeviceSetting()
        {
            return irwinCommunicatorModel.Status == DeviceStatus.Standby && SelectedGpsSetting != GpsSetting.None;
        }

        /// <summary>
        /// Runs as a command handler, so its outcome leaves only through Result and the event
        /// raised after both awaits complete.
        /// </summary>
        private async void UpdateDeviceSetting()
        {


            string version = await irwinCommunicatorModel.GetVersionAsync(instance);
            IRwinVersion deviceVersion = new IRwinVersion(version);
            // An instrument that does not answer gives an empty version.
            if (version.Equals(string.Empty))
            {
                Result = Views.Services.DeviceSettingServiceResult.Fail;
            }
            else if (!SupportsVersion(deviceVersion))
            {
                // An instrument that answers with a version outside the supported range gets
                // Invalid, and no setting is sent to it.
                Result = Views.Services.DeviceSettingServiceResult.Invalid;
            }
            else
            {
                // Reached only for a supported version, and a false return from the write maps to
                // Fail.
                bool success = await irwinCommunicatorModel.SetGpsSetting(instance, SelectedGpsSetting);
                Result = success ? Views.Services.DeviceSettingServiceResult.Success : Views.Services.DeviceSettingServiceResult.Fail;
            }

            // The argument is true on every path, including failure, because the outcome travels
            // in Result. The window rejects any other value.
            OnApplyChanged(BoolEventArgs.From(true));

        }

        public static bool SupportsVersion(IRwinVersion version)
        {
            // Both ends are inclusive, so exactly the minimum or the maximum version is accepted.
            return version >= MinSupportedVersion && version <= MaxSupportedVersion;
        }

        public DeviceSettingServiceViewModel(IrwinCommunicatorModel irwinCommunicatorModel, IIrwinInstance instance)
        {
            // Rejects null arguments at construction rather than at the first command.
            this.irwinCommunicatorModel = ValidationUtil.RequireNonNull(irwinCommunicatorModel);
            this.instance = ValidationUtil.RequireNonNull(instance);
        }

        protected virtual void OnApplyChanged(BoolEventArgs e)
        {
            ApplyEventHandler?.Invoke(this, e);
        }
    }
}
