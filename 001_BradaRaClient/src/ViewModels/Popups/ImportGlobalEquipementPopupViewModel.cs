/*
 * Lets the user pick one equipment entry from the source's equipment list, or add a new one
 * through a nested quick-equipment popup. The incoming source is stored in Values under Source at
 * construction. On validation, the selected model is stored under Equipment before the popup
 * closes with a true result. On load the list is rebuilt, and the initial choice is matched by ID
 * or falls back to the first entry.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Imports;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups {
    public sealed class ImportGlobalEquipementPopupViewModel : PopupViewModel {
        #region Variables

        /// <summary>
        /// Selected entry. The constructor stores the caller's model, and loading replaces it with
        /// the entry of the same ID from the rebuilt list.
        /// </summary>
        private SourceEquipmentDataModel _current;

        private ObservableCollection<SourceEquipmentDataModel> _equipements;

        private RelayCommand _equipmentAddCommand;

        #endregion

        #region Properties
        public SourceEquipmentDataModel Current {
            get {
                return _current;
            }
            set {
                if(_current != value) {
                    _current = value;

                    OnPropertyChanged();
                }
            }
        }

        public ObservableCollection<SourceEquipmentDataModel> Equipments {
            get {
                return _equipements;
            }
            set {
                if(_equipements != value) {
                    _equipements = value;

                    OnPropertyChanged();
                }
            }
        }

        public ICommand EquipmentAddCommand {
            get {
                return _equipmentAddCommand;
            }
        }

        #endregion

        #region Constructors

        public ImportGlobalEquipementPopupViewModel(SourceEquipmentDataModel current, ImportSourceDataModel source) {
            _current = current;
            Values.Add("Source", source);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes the previous entries and assigns a new collection through Equipments so the
        /// view binds to it. The collection is then filled through the field, and each Add raises
        /// the collection's own change notification.
        /// </summary>
        private void LoadEquipements() {
            if(_equipements != null) {
                foreach(SourceEquipmentDataModel current in _equipements) {
                    current.Dispose();
                }
            }
            Equipments = new ObservableCollection<SourceEquipmentDataModel>();
            foreach(DataEquipment equipment in MainViewModel.Instance.Source.Commands.EquipmentList()) {
                _equipements.Add(new SourceEquipmentDataModel(equipment));
            }
        }

        private void OnEquipmentAddCommandExecute(object parameter) {
            try {
                MainViewModel.Instance.PopupOpen<QuickEquipmentPopupViewModel>(PopupEquipmentClose);
            }
            catch(Exception ex) {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// On a true result, rebuilds the list and selects the entry whose ID equals the long that
        /// the quick popup stored under Equipment; if nothing matches, Current is left null.
        /// </summary>
        private void PopupEquipmentClose(PopupViewModel popup) {
            try {
                if(popup.Result == true) {
                    LoadEquipements();
                    if(popup.Values.ContainsKey("Equipment") == true) {
                        Current = Equipments.Where(p => p.ID == (long)popup.Values["Equipment"]).FirstOrDefault();
                    }
                }
            }
            catch(Exception ex) {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion

        #region Overrides

        protected override void OnDispose() {
            _current = null;
            if(_equipements != null) {
                foreach(SourceEquipmentDataModel current in _equipements) {
                    current.Dispose();
                }
                _equipements.Clear();
                _equipements = null;
            }
        }

        protected override void OnInitializeCommand() {
            _equipmentAddCommand = new RelayCommand(OnEquipmentAddCommandExecute);
        }

        /// <summary>
        /// Escape cancels and F1 opens the quick-equipment popup.
        /// </summary>
        protected override void OnInitializeKeyStates() {
            _keyStates = new List<KeyState>() {
                    new KeyState(Key.Escape, CancelCommand),
                    new KeyState(Key.F1, _equipmentAddCommand)
                };
        }

        /// <summary>
        /// The loading indicator is ended in finally, so it stops even when loading fails. An
        /// initial model whose ID is not in the list leaves Current null. With no initial model,
        /// the first entry is chosen, or null if the list is empty.
        /// </summary>
        protected override void OnLoadedCommandExecute(object parameter) {
            try {
                MainViewModel.Instance.LoadingStart();
                LoadEquipements();

                if(_current != null) {
                    Current = _equipements.Where(p => p.ID == _current.ID).FirstOrDefault();
                }
                else {
                    Current = _equipements.Count > 0 ? _equipements[0] : null;
                }
            }
            catch(Exception ex) {
                CoreMVVM.ShowError(ex);
            }
            finally {
                MainViewModel.Instance.LoadingEnd();
            }
        }

        /// <summary>
        /// Stores the selected model itself, not its ID, for the caller to read from Values.
        /// </summary>
        protected override void OnValidateCommandExecute(object parameter) {
            try {
                Values.Add("Equipment", _current);

                Close(true);
            }
            catch(Exception ex) {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion
    }
}
