/*
 * Modal dialog that sets the device setting view model as its DataContext and listens for its
 * apply event. When the event arrives, it copies the view model's result and sets DialogResult to
 * true, which closes the dialog. Closing it any other way leaves Result at Cancel.
 */
using IRwin.Model;
using IRwin.ViewModel;
using IRwin.Views.Services;
using System;

using System.Windows;

namespace IRwin.Views
{
    public partial class DeviceSettingServiceWindow 
    {
        private readonly DeviceSettingServiceViewModel viewModel;

        /// <summary>
        /// Stays Cancel if the window closes before the view model applies.
        /// </summary>
        public DeviceSettingServiceResult Result { get; private set; } = DeviceSettingServiceResult.Cancel;

        public DeviceSettingServiceWindow(Models.IrwinCommunication.IrwinCommunicatorModel irwinCommunicatorModel, Models.IrwinCommunication.IIrwinInstance instance)
        {
            InitializeComponent();

            viewModel = new DeviceSettingServiceViewModel(irwinCommunicatorModel, instance);
            viewModel.ApplyEventHandler += Apply;

            DataContext = viewModel;

        }

        private void Apply(object sender, BoolEventArgs e)
        {
            if (!e.Value)
            {
                throw new ArgumentException("Shouldn't come here, args should always be true");
            }

            if (!viewModel.Result.HasValue)
            {
                throw new ArgumentException("View model did not set a result.");
            }

            Result = viewModel.Result.Value;
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
