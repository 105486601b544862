using System;
using System.Windows.Input;

namespace IRwin.ViewModel
{
    /// <summary>
    /// Command over a delegate; the typed form receives the command parameter cast to T.
    /// Without a canExecute delegate it is always enabled.
    /// </summary>
    public class ExtendedCommand<T> : IExtendedCommand
    {
        private readonly Action<T> execute;
        private readonly Func<bool> canExecute;

        public ExtendedCommand(Action execute) : this(execute, null) { }

        public ExtendedCommand(Action execute, Func<bool> canExecute) : this(_ => execute(), canExecute) { }

        public ExtendedCommand(Action<T> execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        private event EventHandler canExecuteChanged;

        /// <summary>
        /// Handlers also hear CommandManager.RequerySuggested, so bound controls re-query after
        /// user input as well as on RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { canExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { canExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute();

        public void Execute(object parameter) => execute(parameter is T value ? value : default);

        public void RaiseCanExecuteChanged() => canExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
