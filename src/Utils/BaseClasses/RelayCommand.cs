using System;
using System.Windows.Input;

namespace HolodeckClient.Utils.BaseClasses
{
    /// <summary>
    /// Command that hands its parameter on to an action; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute(parameter);
    }

    /// <summary>
    /// Command whose parameter is cast to T before it reaches the action.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public RelayCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute((T)parameter);
    }
}
