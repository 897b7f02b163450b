// Stand-in for the old Prism library (Composite Application Library, namespace
// Microsoft.Practices.Composite.Presentation.Commands): DelegateCommand<T> with the members the callers use.
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    /// <summary>
    /// A command that runs a delegate; CanExecute asks the optional predicate (true without one).
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool>? _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool>? canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// Re-queried whenever WPF's command manager suggests it (input, focus changes).
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter) => _canExecuteMethod == null || _canExecuteMethod((T)parameter!);

        public void Execute(object? parameter) => _executeMethod((T)parameter!);
    }
}
