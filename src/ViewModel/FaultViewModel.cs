/*
 * Exposes the fault queues held by FaultModel.Instance for binding, together with a clear command.
 * The command is created on first access and can run only while at least one queue still holds a
 * fault.
 */
using IRwin.Model.FaultCollection;
using IRwin.Tools;

namespace IRwin.ViewModel
{
    class FaultViewModel : ViewModelBase
    {
        private IExtendedCommand clearFaultsCommand;

        public IExtendedCommand ClearFaultsCommand
        {
            get { return clearFaultsCommand ?? (clearFaultsCommand = new ExtendedCommand<object>(ClearFaults, CanClearFaults)); }
        }

        public LimitedQueue<Fault>[] Faults => FaultModel.Instance.Faults;

        public int CountFaultParts => FaultModel.Instance.Faults.Length;

        public void ClearFaults()
        {
            FaultModel.Instance.ClearFaults();
        }

        public bool CanClearFaults()
        {
            bool result = false;
            foreach (LimitedQueue<Fault> queue in Faults)
            {
                if (!queue.IsEmpty) {
                    result = true;
                }
            }
            return result;
        }
    }
}
