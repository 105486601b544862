/*
 * Adds a parameterless RaiseCanExecuteChanged method to the WPF ICommand contract.
 */
using System.Windows.Input;

namespace IRwin.ViewModel
{
    public interface IExtendedCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }
}
