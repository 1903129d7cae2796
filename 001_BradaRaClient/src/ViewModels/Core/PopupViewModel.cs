/*
 * Base for modal popups that report a boolean result and a Values dictionary back through a
 * callback, then ask the master view model to close them by their PopupId. The cancel command
 * routes to Close(false) and the validate command to Close(true), and both handlers can be
 * overridden.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Core {
    public abstract class PopupViewModel : BaseViewModel {
        private bool _dialogResult;
        private Guid _popupId;

        private Action<PopupViewModel> _callback;

        /// <summary>
        /// Free-form results for the callback to read; the dictionary starts empty and is never
        /// replaced.
        /// </summary>
        private Dictionary<string, object> _values;

        private readonly RelayCommand _cancelCommand;
        private readonly RelayCommand _validateCommand;

        public Action<PopupViewModel> Callback {
            get => _callback;
            set {
                if (_callback != value) {
                    _callback = value;

                    OnPropertyChanged(nameof(Callback));
                }
            }
        }
        public ICommand CancelCommand => _cancelCommand;
        public Guid PopupId {
            get => _popupId;
            set {
                if (_popupId != value) {
                    _popupId = value;

                    OnPropertyChanged(nameof(PopupId));
                }
            }
        }
        public bool Result {
            get => _dialogResult;
            set {
                if (_dialogResult != value) {
                    _dialogResult = value;

                    OnPropertyChanged(nameof(Result));
                }
            }
        }
        public ICommand ValidateCommand => _validateCommand;
        public Dictionary<string, object> Values => _values;

        public PopupViewModel() {
            _dialogResult = false;
            _popupId = Guid.Empty;

            _values = [];

            _cancelCommand = new RelayCommand(OnCancelCommandExecute);
            _validateCommand = new RelayCommand(OnValidateCommandExecute);

            // This virtual call runs before any derived constructor body, so an override cannot
            // rely on fields that the derived constructor sets.
            OnInitializeKeyStates();
        }

        public void Close(bool result) {
            // Result is set before the callback is dispatched so the callback reads the final
            // outcome.
            Result = result;

            if (_callback != null) {
                CoreMVVM.SafeUIDispatch(() => {
                    _callback(this);
                });
            }

            // Closes by id, which stays Guid.Empty unless PopupOpen has assigned one.
            ContextMVVM.Master.PopupClose(PopupId);
        }

        protected virtual void OnCancelCommandExecute(object parameter) => Close(false);
        protected virtual void OnValidateCommandExecute(object parameter) => Close(true);
    }
}
