// Stand-in for Prism (not served here): the members this client calls, written from its callers.
using System;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Shared CanExecuteChanged plumbing, without the WPF CommandManager: raised on the thread that
    /// made the command (through its SynchronizationContext), where the bound controls live; directly
    /// when it had none.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            if (_context != null && _context != SynchronizationContext.Current)
            {
                _context.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
                return;
            }

            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) => CanExecuteObject(parameter);
        void ICommand.Execute(object parameter) => ExecuteObject(parameter);
        protected abstract bool CanExecuteObject(object parameter);
        protected abstract void ExecuteObject(object parameter);
    }

    /// <summary>Command without a parameter.</summary>
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _execute();
        public bool CanExecute() => _canExecute();
        protected override bool CanExecuteObject(object parameter) => CanExecute();
        protected override void ExecuteObject(object parameter) => Execute();
    }

    /// <summary>Command with a parameter of type T; a null parameter becomes default(T).</summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _execute(parameter);
        public bool CanExecute(T parameter) => _canExecute(parameter);
        protected override bool CanExecuteObject(object parameter) => CanExecute(Convert(parameter));
        protected override void ExecuteObject(object parameter) => Execute(Convert(parameter));
        private static T Convert(object parameter) => parameter == null ? default : (T)parameter;
    }
}
