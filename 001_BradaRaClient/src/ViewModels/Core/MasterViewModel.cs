/*
 * Keeps the open popups, floating panels and notifications of the application shell, and decides
 * which key bindings the keyboard listener polls. Popups are stacked: opening one adds it at the
 * end, and the last popup's KeyStates become the active keys, or the content's when no popup is
 * open, so shortcuts only reach the topmost popup. Opening creates the instance through CoreMVVM,
 * assigns the callback and enters navigation. Closing runs OnNavigationLeave, Dispose and removal
 * through the UI dispatcher. Failures are reported through CoreMVVM.ShowError instead of being
 * thrown, and in that case the open methods return null.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Core {
    public abstract class MasterViewModel : ContentHolderViewModel {
        private bool _keyboardShortcutActive;

        private readonly ObservableCollection<PopupViewModel> _popups;
        private readonly ObservableCollection<FloatingViewModel> _floatings;
        private readonly ObservableCollection<NotificationDataModel> _notifications;

        private static readonly string _rootPath;

        public ObservableCollection<FloatingViewModel> Floatings => _floatings;
        public bool HavePopups => _popups.Count > 0;
        public bool KeyboardShortcutActive {
            get => _keyboardShortcutActive;
            set {
                if (_keyboardShortcutActive != value) {
                    _keyboardShortcutActive = value;

                    OnPropertyChanged(nameof(KeyboardShortcutActive));
                }
            }
        }
        public ObservableCollection<NotificationDataModel> Notifications => _notifications;
        public ObservableCollection<PopupViewModel> Popups => _popups;
        public static string RootPath => _rootPath;
        /// <summary>
        /// Read from the executing assembly on each access and formatted by Version.ToString.
        /// </summary>
        public static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        static MasterViewModel() {
            // Directory of the executing assembly, computed once for all instances.
            _rootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        public MasterViewModel() : base() {
            _keyboardShortcutActive = false;

            _popups = [];
            _floatings = [];
            _notifications = [];
        }

        public void FloatingClose(FloatingViewModel instance) {
            CoreMVVM.SafeUIDispatch(() => {
                try {
                    // After a removal the index is stepped back so the element that shifted into
                    // this slot is checked too, which removes every entry equal to the instance.
                    for (int i = 0; i < _floatings.Count; i++) {
                        if (_floatings[i] == instance) {
                            _floatings[i].OnNavigationLeave();
                            _floatings[i].Dispose();
                            _floatings.Remove(_floatings[i]);
                            i--;
                        }
                    }
                }
                catch (Exception e) {
                    CoreMVVM.ShowError(e, false);
                }
            });
        }
        public T FloatingOpen<T>(Action<FloatingViewModel> closeCallback, params object[] args) where T : FloatingViewModel {
            try {
                // A null instance from CoreMVVM.CreateViewModelInstance is passed back as null,
                // and nothing is added.
                FloatingViewModel instance = (FloatingViewModel)CoreMVVM.CreateViewModelInstance(typeof(T), args);
                if (instance == null)
                    return null;

                instance.CloseCallback = closeCallback;

                // Added before OnNavigationEnter, so the instance is already in Floatings when its
                // enter logic runs.
                _floatings.Add(instance);

                instance.OnNavigationEnter();

                return (T)instance;
            }
            catch (Exception e) {
                CoreMVVM.ShowError(e, false);
                return null;
            }
        }
        public void Notification(string title, string message) {
            Notification(new NotificationDataModel(title, message));
        }
        public void Notification(string title, string message, string commandTitle, ICommand command, object commandParameter = null) {
            Notification(new NotificationDataModel(title, message, commandTitle, command, commandParameter));
        }
        public void Notification(NotificationDataModel data) {
            CoreMVVM.SafeUIDispatch(() => {
                Notifications.Add(data);
            });
        }

        public void PopupClose(Guid id) {
            CoreMVVM.SafeUIDispatch(() => {
                try {
                    // Uses the same step-back removal as FloatingClose, matched by the Guid
                    // assigned in PopupOpen.
                    for (int i = 0; i < _popups.Count; i++) {
                        if (_popups[i].PopupId == id) {
                            _popups[i].OnNavigationLeave();
                            _popups[i].Dispose();
                            _popups.Remove(_popups[i]);
                            i--;
                        }
                    }

                    // Recomputed after removal so the keys of the popup now on top, or of the
                    // content, become active.
                    RefreshKeyStates();

                    OnPropertyChanged(nameof(HavePopups));
                }
                catch (Exception e) {
                    CoreMVVM.ShowError(e, false);
                }
            });
        }
        public void PopupClose(PopupViewModel instance) {
            CoreMVVM.SafeUIDispatch(() => {
                try {
                    for (int i = 0; i < _popups.Count; i++) {
                        if (_popups[i] == instance) {
                            _popups[i].OnNavigationLeave();
                            _popups[i].Dispose();
                            _popups.Remove(_popups[i]);
                            i--;
                        }
                    }

                    RefreshKeyStates();

                    OnPropertyChanged(nameof(HavePopups));
                }
                catch (Exception e) {
                    CoreMVVM.ShowError(e, false);
                }
            });
        }
        public void PopupCloseAll() {
            CoreMVVM.SafeUIDispatch(() => {
                // The increment clause decrements and then increments, which leaves i at 0, so
                // each pass handles the first popup and the loop ends once the collection is
                // empty.
                for (int i = 0; i < _popups.Count; i--, i++) {
                    _popups[i].OnNavigationLeave();
                    _popups[i].Dispose();
                    _popups.Remove(_popups[i]);
                }

                RefreshKeyStates();

                OnPropertyChanged(nameof(HavePopups));
            });
        }
        public Guid? PopupOpen<T>(Action<PopupViewModel> callback, params object[] args) where T : PopupViewModel {
            try {
                PopupViewModel instance = (PopupViewModel)CoreMVVM.CreateViewModelInstance(typeof(T), args);

                if (instance == null)
                    return null;

                // A fresh Guid for each opening; PopupOpen returns it so callers can later close
                // this popup with PopupClose(Guid).
                instance.PopupId = Guid.NewGuid();
                instance.Callback = callback;

                _popups.Add(instance);

                instance.OnNavigationEnter();

                // Runs after the Add so the new popup is the last element and its KeyStates take
                // over.
                RefreshKeyStates();

                OnPropertyChanged(nameof(HavePopups));

                return instance.PopupId;
            }
            catch (Exception e) {
                CoreMVVM.ShowError(e, false);
                return null;
            }
        }
        public Guid? PopupOpenSingle<T>(Action<PopupViewModel> callback, params object[] args) where T : PopupViewModel {
            try {
                // Closes every open popup so the new one is opened alone.
                PopupCloseAll();
                return PopupOpen<T>(callback, args);
            }
            catch (Exception e) {
                CoreMVVM.ShowError(e, false);
                return null;
            }
        }

        public void RefreshKeyStates() {
            try {
                // The index ^1 picks the last, most recently opened popup; with no popups the
                // content's key list is used, and a null content clears the active keys.
                if (_popups.Count > 0)
                    KeyboardListener.Keys = _popups[^1].KeyStates;
                else
                    KeyboardListener.Keys = _content?.KeyStates;
            }
            catch (Exception e) {
                CoreMVVM.ShowError(e, false);
            }
        }

        /// <summary>
        /// Keeps the listener in step when the shown content changes, which only takes effect while
        /// no popup is open.
        /// </summary>
        protected override void OnContentModify() => RefreshKeyStates();
    }
}
