/*
 * Wraps two settable delegates as an ICommand, passing the caller's parameter through to each of
 * them.
 */
using System;
using System.Windows.Input;

namespace PetWaterPowerDock.common
{
    internal class CommandBase : ICommand
    {
        public Action<object> DoExcute { get; set; }
        public Func<object, bool> DoCanExcute { get; set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // When DoCanExcute is unset, this returns false, so the command counts as not
            // executable.
            return DoCanExcute?.Invoke(parameter) ?? false;
        }

        public void Execute(object parameter)
        {
            // When DoExcute is unset, executing the command does nothing.
            DoExcute?.Invoke(parameter);
        }
    }
}
