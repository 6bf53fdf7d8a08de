using System;
using System.Windows.Input;

namespace ZENLANIX.Client.Shared.Utils
{
    /// <summary>
    /// A command that can run while IsEnabled is true.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        private readonly Action execute;
        private bool isEnabled;

        public SimpleCommand(Action execute, bool isEnabled)
        {
            this.execute = execute;
            this.isEnabled = isEnabled;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            return IsEnabled;
        }

        public void Execute(object parameter)
        {
            if (IsEnabled)
                execute();
        }
    }
}
