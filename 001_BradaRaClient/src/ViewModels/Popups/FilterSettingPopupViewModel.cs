/*
 * Edits the telescope filter list stored in the source settings, using a selected filter (Detail)
 * and a separate editing copy (Modify). Add starts a blank copy in create mode, and Modify clones
 * the selected filter. Save validates the copy and writes the settings, while Cancel drops the
 * copy. Opening the popup and deleting a filter both select the first filter, or start a new one
 * when the list is empty. Adds and deletes mark the main view for a refresh, which happens only
 * when the popup is validated.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.Files;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups {
    public sealed class FilterSettingPopupViewModel : PopupViewModel {
        /// <summary>
        /// Set by add and delete so that validation refreshes the main view before closing.
        /// </summary>
        private Boolean _toRefresh;

        private Boolean _createMode;
        private AstroFilterDataModel _detail;
        private AstroFilterDataModel _modify;

        private RelayCommand _addCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _modifyCommand;

        public ICommand AddCommand {
            get { return _addCommand; }
        }

        public Boolean CreateMode {
            get { return _createMode; }
            set {
                if(_createMode != value) {
                    _createMode = value;
                    OnPropertyChanged(nameof(CreateMode));
                }
            }
        }

        public ICommand DeleteCommand {
            get { return _deleteCommand; }
        }

        /// <summary>
        /// Changing the selection discards any edit in progress, so a pending edit is not carried
        /// over to another filter.
        /// </summary>
        public AstroFilterDataModel Detail {
            get { return _detail; }
            set {
                if(_detail != value) {
                    _detail = value;
                    OnPropertyChanged(nameof(Detail));

                    Modify = null;
                }
            }
        }

        public AstroFilterDataModel Modify {
            get { return _modify; }
            set {
                if (_modify != value) {
                    _modify = value;
                    OnPropertyChanged(nameof(Modify));
                }
            }
        }

        public ICommand ModifyCommand {
            get { return _modifyCommand; }
        }

        public ICommand SaveCommand {
            get { return _saveCommand; }
        }

        public ObservableCollection<AstroFilterDataModel> Filters {
            get { return MainViewModel.Instance.Source.Settings.Filters; }
        }

        public FilterSettingPopupViewModel() {
            _toRefresh = false;

            // Assigns the field directly, so no change notification is raised and Modify is left
            // as it is.
            if(MainViewModel.Instance.Source.Settings.Filters.Count > 0) {
                _detail = MainViewModel.Instance.Source.Settings.Filters[0];
            } else {
                OnAddCommandExecute(null);
            }
        }

        protected override void OnCancelCommandExecute(Object parameter) {
            try {
                Modify = null;
            } catch(Exception e) {
                CoreMVVM.ShowError(e);
            }
        }

        protected override void OnInitializeCommand() {
            _addCommand = new RelayCommand(OnAddCommandExecute);
            _deleteCommand = new RelayCommand(OnDeleteCommandExecute);
            _saveCommand = new RelayCommand(OnSaveCommandExecute);
            _modifyCommand = new RelayCommand(OnModifyCommandExecute);
        }

        protected override void OnInitializeKeyStates() {
            _keyStates = new List<KeyState>();
            // Escape validates rather than cancels, so it also triggers any pending refresh.
            _keyStates.Add(new KeyState(Key.Escape, ValidateCommand));
        }

        protected override void OnValidateCommandExecute(Object parameter) {
            try {
                // The refresh runs once, on close, however many adds or deletes happened before.
                if(_toRefresh) {
                    MainViewModel.Instance.Refresh();
                }

                Close(true);
            } catch (Exception e) {
                CoreMVVM.ShowError(e);
            }
        }

        private void OnAddCommandExecute(Object parameter) {
            try {
                CreateMode = true;
                // Detail must be cleared first because its setter nulls Modify; the blank copy has
                // to be assigned afterwards.
                Detail = null;
                Modify = new AstroFilterDataModel(new Models.TelescopeFilter());
                // Marked as soon as adding starts, before anything is saved.
                _toRefresh = true;
            } catch (Exception e) {
                CoreMVVM.ShowError(e);
            }
        }

        private async void OnDeleteCommandExecute(Object parameter) {
            try {
                if (_detail == null) {
                    return;
                }

                // Any answer other than Yes leaves the list untouched.
                var result = await CoreMVVM.ShowQuestion("Etes-vous sûr de vouloir supprimer le filtre '" + _detail.Name + "' ?", false);
                if (result != MessageBoxResult.Yes) {
                    return;
                }

                Filters.Remove(Detail);
                // The filter is removed and the settings saved before a new selection is made, so
                // the saved list no longer contains the deleted filter.
                Detail = null;

                MainViewModel.Instance.Source.Settings.Save();

                if (MainViewModel.Instance.Source.Settings.Filters.Count > 0) {
                    Detail = MainViewModel.Instance.Source.Settings.Filters[0];
                } else {
                    OnAddCommandExecute(null);
                }

                _toRefresh = true;
            } catch (Exception e) {
                CoreMVVM.ShowError(e);
            }
        }

        private void OnModifyCommandExecute(Object parameter) {
            try {
                if (_detail == null) {
                    return;
                }

                CreateMode = false;
                // Edits a clone of the underlying filter, so the selected filter stays unchanged
                // until Save copies the name back.
                Modify = new AstroFilterDataModel(Detail.GetData().Clone());
            } catch (Exception e) {
                CoreMVVM.ShowError(e);
            }
        }

        private void OnSaveCommandExecute(Object parameter) {
            try {
                // Save needs an editing copy. In edit mode it also needs a selection whose Code
                // matches the copy's, so a code cannot be changed once it is created.
                if (_createMode == true && _modify == null) {
                    return;
                }

                if (_createMode == false) {
                    if (_modify == null || _detail == null) {
                        return;
                    }

                    if (_modify.Code != _detail.Code) {
                        return;
                    }
                }

                // The code must be non-blank and contain no space or underscore: Ha passes, while
                // "H a" and H_a are rejected with a warning.
                if (String.IsNullOrWhiteSpace(_modify.Code) || _modify.Code.IndexOf(" ") >= 0 || _modify.Code.IndexOf("_") >= 0) {
                    CoreMVVM.ShowWarning("Vous devez saisir un code sans espace et caractères spéciaux pour le filtre.");
                    return;
                }

                if (String.IsNullOrWhiteSpace(_modify.Name)) {
                    CoreMVVM.ShowWarning("Vous devez saisir un nom pour le filtre.");
                    return;
                }

                // A new filter is appended and selected, and setting Detail clears Modify. An edit
                // copies back only the name.
                if (_createMode) {
                    Filters.Add(_modify);
                    Detail = _modify;
                } else {
                    _detail.Name = _modify.Name;
                }

                // Settings are written before the editing copy is dropped, so a failed write
                // reaches the catch with the copy still open.
                MainViewModel.Instance.Source.Settings.Save();
                Modify = null;
            } catch (Exception e) {
                CoreMVVM.ShowError(e);
            }
        }
    }
}
