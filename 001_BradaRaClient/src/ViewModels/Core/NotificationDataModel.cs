/*
 * Carries the title, message and optional action of one notification, and removes itself from the
 * main view model's list when its completed command runs.
 */
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Core {
    public sealed class NotificationDataModel : BaseDataModel {
        private string _title;
        private string _message;
        private string _commandTitle;
        private object _commandParameter;
        private ICommand _command;
        private ICommand _completedCommand;

        public ICommand Command => _command;
        public ICommand CompletedCommand => _completedCommand;
        public object CommandParameter => _commandParameter;
        public string CommandTitle => _commandTitle;
        public string Message => _message;
        public string Title => _title;

        public NotificationDataModel(string title, string message) : this(title, message, null, null, null) { }
        public NotificationDataModel(string title, string message, string commandTitle, ICommand command, object commandParameter) {
            _title = title;
            _message = message;

            _command = command;
            _commandParameter = commandParameter;
            _commandTitle = commandTitle;

            // Blank or whitespace-only text is turned into null, so a consumer only needs a null
            // check to tell whether a title or message exists.
            if (string.IsNullOrWhiteSpace(_title)) {
                _title = null;
            }
            if (string.IsNullOrWhiteSpace(_message)) {
                _message = null;
            }
        }

        /// <summary>
        /// The command is created in this hook rather than in the constructor, so CompletedCommand
        /// stays null until the hook runs.
        /// </summary>
        protected override void OnInitializeCommand() {
            _completedCommand = new RelayCommand(OnCompletedCommandExecute);
        }

        private void OnCompletedCommandExecute(object parameter) {
            MainViewModel.Instance.Notifications.Remove(this);
        }
    }
}
