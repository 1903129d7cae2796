/*
 * Non-generic RelayCommand<object> whose constructors fill the base's ExecuteAction and optional
 * CanExecuteFunction, so the actions take an untyped parameter.
 */
using System;

namespace BradaRa.Client.ViewModels.Core {
    public class RelayCommand : RelayCommand<object> {
        public RelayCommand() : base() { }
        public RelayCommand(Action<object> executeAction) : base() {
            ExecuteAction = executeAction;
        }
        public RelayCommand(Action<object> executeAction, Func<object, bool> canExecute) : base() {
            ExecuteAction = executeAction;
            CanExecuteFunction = canExecute;
        }
    }
}
