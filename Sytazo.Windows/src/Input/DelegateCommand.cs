using System;
using System.Windows.Input;

namespace Sytazo.Windows.Input
{
    /// <summary>
    /// 执行一个委托的命令
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // The event is forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on input changes. That event holds its handlers weakly, so the subscriber
            // must keep its own handler alive.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// Without a canExecute delegate, the command can always execute.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _execute();
    }

    /// <summary>
    /// 以命令参数执行一个委托的命令
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// A null parameter or one of another type is passed as default(T). For example, a string
        /// parameter with T as int arrives as 0.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter is T t ? t : default(T)) ?? true;

        public void Execute(object parameter) => _execute(parameter is T t ? t : default(T));
    }
}
