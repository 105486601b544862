using IRwin.Models;
using System.Windows;

namespace IRwin.Views.Services
{
    public sealed class SelectFilterService : AbstractErrorDialogService, ISelectFilterService
    {
        /// <summary>
        /// True only when the window closed with DialogResult true; any other close yields false.
        /// Owner keeps the dialog centred over and above the main window.
        /// </summary>
        public bool SelectFilter(GasRangeModel gasRangeModel, FilterStrategyModel filterStrategyModel)
        {
            // Configure the dialog to be displayed
            SelectFilterServiceWindow selectFilterServiceWindow = new SelectFilterServiceWindow(gasRangeModel, filterStrategyModel)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // Open the dialog box modally 
            bool? result = selectFilterServiceWindow.ShowDialog();

            // Process data entered by user if any
            return result == true;
        }
    }
}
