using System;
using System.Windows.Input;

namespace WpfTools.MVVM
{
    /// <summary>
    /// A command that runs the given action and asks the given predicate whether it can run.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;
        private event EventHandler canExecuteChanged;

        public ActionCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Listeners hear both this command's own notifications and WPF's requery of all commands.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        /// <summary>
        /// Tells the listeners of this command to ask CanExecute again.
        /// </summary>
        /// <param name="requeryAllCommands">If true, all commands of the application are asked again, not only this one.</param>
        public void RaiseCanExecuteChanged(bool requeryAllCommands)
        {
            canExecuteChanged?.Invoke(this, EventArgs.Empty);
            if (requeryAllCommands)
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
