/*
 * Edits a single night record in a popup: a new night dated now, a new night at a given date, or
 * an existing night put into edit mode. When the popup loads, it fills the site and equipment
 * lists from the data source. It then swaps the working copy's Site and Equipment for the list
 * entries with the same ID. F1 and F2 open nested quick-add popups; when one closes with a
 * positive result, the matching list is reloaded and the new item is selected from the ID it
 * returns. Validate applies the changes and hands the night ID back through Values, and Cancel
 * discards them.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class QuickNightPopupViewModel : PopupViewModel
    {
        #region Fields

        /// <summary>
        /// Night being edited; selections made in this popup are written to its Modify part, which
        /// Validate applies and Cancel discards.
        /// </summary>
        private SourceNightDataModel _data;
        /// <summary>
        /// Both lists are rebuilt by LoadSites and LoadEquipements and their items are disposed by
        /// this view model, both on reload and in OnDispose.
        /// </summary>
        private ObservableCollection<SourceSiteDataModel> _sites;
        private ObservableCollection<SourceEquipmentDataModel> _equipements;
        private RelayCommand _siteAddCommand;
        private RelayCommand _equipmentAddCommand;

        #endregion

        #region Properties

        public SourceNightDataModel Data
        {
            get => _data;
        }

        public ObservableCollection<SourceEquipmentDataModel> Equipments
        {
            get => _equipements;
            set
            {
                if (_equipements != value)
                {
                    _equipements = value;
                    OnPropertyChanged("Equipments");
                };
            }
        }

        public System.Windows.Input.ICommand EquipmentAddCommand
        {
            get => _equipmentAddCommand;
        }

        public ObservableCollection<SourceSiteDataModel> Sites
        {
            get => _sites;
            set
            {
                if (_sites != value)
                {
                    _sites = value;
                    OnPropertyChanged("Sites");
                };
            }
        }

        public System.Windows.Input.ICommand SiteAddCommand
        {
            get => _siteAddCommand;
        }

        #endregion

        #region Constructors

        public QuickNightPopupViewModel()
        {
            _data = new SourceNightDataModel(DateTime.Now);
        }

        public QuickNightPopupViewModel(DateTime date)
        {
            _data = new SourceNightDataModel(date);
        }

        /// <summary>
        /// Only this constructor calls Edit on the model it receives, so changes made in the popup
        /// go through the model's edit state before Apply or Discard.
        /// </summary>
        public QuickNightPopupViewModel(SourceNightDataModel data)
        {
            _data = data;
            _data.Edit();
        }

        #endregion

        #region Overrides

        protected override void OnDispose()
        {
            if (_sites != null)
            {
                foreach (SourceSiteDataModel item in _sites)
                {
                    // An entry with the same ID as the night's Site is left undisposed, since the
                    // night model may hold that very instance. For example, with Site ID 7 every
                    // entry except ID 7 is disposed, and when Site is null every entry is
                    // disposed.
                    if (_data.Site == null || item.ID != _data.Site?.ID)
                    {
                        item.Dispose();
                    }
                }
                _sites.Clear();
                _sites = null;
            }

            if (_equipements != null)
            {
                foreach (SourceEquipmentDataModel item in _equipements)
                {
                    if (_data.Equipment == null || item.ID != _data.Equipment?.ID)
                    {
                        item.Dispose();
                    }
                }
                _equipements.Clear();
                _equipements = null;
            }

            _data = null;
        }

        /// <summary>
        /// If Discard throws, the error is shown and Close is skipped, so the popup stays open.
        /// </summary>
        protected override void OnCancelCommandExecute(object parameter)
        {
            try
            {
                _data.Discard();
                Close(false);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        protected override void OnInitializeCommand()
        {
            _equipmentAddCommand = new RelayCommand(OnEquipmentAddCommandExecute);
            _siteAddCommand = new RelayCommand(OnSiteAddCommandExecute);
        }

        /// <summary>
        /// Binds F1 and F2 to the command fields, so OnInitializeCommand must already have run;
        /// otherwise those keys would be bound to null.
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(System.Windows.Input.Key.Escape, CancelCommand));
            _keyStates.Add(new KeyState(System.Windows.Input.Key.F1, _siteAddCommand));
            _keyStates.Add(new KeyState(System.Windows.Input.Key.F2, _equipmentAddCommand));
        }

        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                // The LoadingEnd call in finally pairs with this call even when loading throws.
                MainViewModel.Instance.LoadingStart();
                LoadSites();
                // The freshly loaded list holds new instances, so the working copy's Site is
                // replaced by the entry with the same ID, letting a selector match it by
                // reference. If no entry has that ID, FirstOrDefault yields null and the selection
                // is cleared.
                if (_data.Modify.Site != null)
                {
                    _data.Modify.Site = _sites.Where(p => p.ID == _data.Modify.Site.ID).FirstOrDefault();
                }

                LoadEquipements();
                if (_data.Modify.Equipment != null)
                {
                    _data.Modify.Equipment = _equipements.Where(p => p.ID == _data.Modify.Equipment.ID).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
            finally
            {
                MainViewModel.Instance.LoadingEnd();
            }
        }

        protected override void OnValidateCommandExecute(object parameter)
        {
            try
            {
                // The ID is read after Apply, so the caller gets it as it stands once the changes
                // are committed. If Apply throws, nothing is added and the popup stays open.
                _data.Apply();
                Values.Add("Night", _data.ID);
                Close(true);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes the previous entries, keeping any whose ID matches the night's Equipment, then
        /// assigns a new collection through the property so bindings are notified. It fills that
        /// collection from EquipmentList through the field, which the setter has just pointed at
        /// the same collection.
        /// </summary>
        private void LoadEquipements()
        {
            if (_equipements != null)
            {
                foreach (SourceEquipmentDataModel item in _equipements)
                {
                    if (_data.Equipment == null || item.ID != _data.Equipment?.ID)
                    {
                        item.Dispose();
                    }
                }
            }
            Equipments = new ObservableCollection<SourceEquipmentDataModel>();
            foreach (DataEquipment row in MainViewModel.Instance.Source.Commands.EquipmentList())
            {
                _equipements.Add(new SourceEquipmentDataModel(row));
            }
        }

        private void LoadSites()
        {
            if (_sites != null)
            {
                foreach (SourceSiteDataModel item in _sites)
                {
                    if (_data.Site == null || item.ID != _data.Site?.ID)
                    {
                        item.Dispose();
                    }
                }
            }
            Sites = new ObservableCollection<SourceSiteDataModel>();
            foreach (DataSite row in MainViewModel.Instance.Source.Commands.SiteList())
            {
                _sites.Add(new SourceSiteDataModel(row));
            }
        }

        private void OnEquipmentAddCommandExecute(object parameter)
        {
            try
            {
                MainViewModel.Instance.PopupOpen<QuickEquipmentPopupViewModel>(PopupEquipmentClose);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void OnSiteAddCommandExecute(object parameter)
        {
            try
            {
                MainViewModel.Instance.PopupOpen<QuickSitePopupViewModel>(PopupSiteClose);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void PopupEquipmentClose(PopupViewModel popup)
        {
            try
            {
                // Only a positive close reloads the list, so the equipment just created appears in
                // it, and the ID from the child's Values then selects it. The cast unboxes, so the
                // stored value must be a boxed long; anything else throws and is shown as an
                // error.
                if (popup.Result)
                {
                    LoadEquipements();

                    if (popup.Values.ContainsKey("Equipment"))
                    {
                        _data.Modify.Equipment = _equipements.Where(p => p.ID == (long)popup.Values["Equipment"]).FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Same flow as PopupEquipmentClose, applied to sites and to the "Site" key that
        /// QuickSitePopupViewModel adds on validation.
        /// </summary>
        private void PopupSiteClose(PopupViewModel popup)
        {
            try
            {
                if (popup.Result)
                {
                    LoadSites();

                    if (popup.Values.ContainsKey("Site"))
                    {
                        _data.Modify.Site = _sites.Where(p => p.ID == (long)popup.Values["Site"]).FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion
    }
}
