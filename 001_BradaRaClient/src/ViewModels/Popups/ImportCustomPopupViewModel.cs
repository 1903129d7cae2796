/*
 * Runs a popup where the user picks a date, site and equipment for an import and then settles
 * which night the import belongs to. On load it fills the site and equipment lists from
 * MainViewModel.Instance.Source.Commands. F1 and F2 open quick-add popups, and their close
 * callbacks reload the matching list and select the new entry. Validation searches for nights with
 * the same date, site and equipment, then closes with the result in Values["Item"]. That result is
 * either an existing night or an object[] of date, site and equipment meaning a new one. Changing
 * the date, site or equipment clears any conflict list, so the next validation searches again.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class ImportCustomPopupViewModel : PopupViewModel
    {
        private DateTime _date;
        private SourceSiteDataModel _currentSite;
        private SourceNightDataModel _currentConflict;
        private SourceEquipmentDataModel _currentEquipment;
        /// <summary>
        /// Null means no conflict list has been built for the current parameters; validation uses
        /// null versus non-null to choose between building the list and resolving the user's pick.
        /// </summary>
        private List<SourceNightDataModel> _conflicts;
        private ObservableCollection<SourceSiteDataModel> _sites;
        private ObservableCollection<SourceEquipmentDataModel> _equipements;
        private RelayCommand _siteAddCommand;
        private RelayCommand _equipmentAddCommand;

        public DateTime Date
        {
            get { return _date; }
            set
            {
                if (_date != value)
                {
                    _date = value;
                    OnPropertyChanged(nameof(Date));
                    // Dropping the conflicts makes the next validate search again with the new
                    // value instead of resolving a stale list; CurrentSite and CurrentEquipment do
                    // the same.
                    CurrentConflict = null;
                    Conflicts = null;
                }
            }
        }

        public List<SourceNightDataModel> Conflicts
        {
            get { return _conflicts; }
            set
            {
                if (_conflicts != value)
                {
                    _conflicts = value;
                    OnPropertyChanged(nameof(Conflicts));
                }
            }
        }


        public SourceNightDataModel CurrentConflict
        {
            get { return _currentConflict; }
            set
            {
                if (_currentConflict != value)
                {
                    _currentConflict = value;
                    OnPropertyChanged(nameof(CurrentConflict));
                }
            }
        }

        public SourceEquipmentDataModel CurrentEquipment
        {
            get { return _currentEquipment; }
            set
            {
                if (_currentEquipment != value)
                {
                    _currentEquipment = value;
                    OnPropertyChanged(nameof(CurrentEquipment));
                    CurrentConflict = null;
                    Conflicts = null;
                }
            }
        }

        public ObservableCollection<SourceEquipmentDataModel> Equipments
        {
            get { return _equipements; }
            set
            {
                if (_equipements != value)
                {
                    _equipements = value;
                    OnPropertyChanged(nameof(Equipments));
                }
            }
        }

        public ICommand EquipmentAddCommand
        {
            get { return _equipmentAddCommand; }
        }

        public SourceSiteDataModel CurrentSite
        {
            get { return _currentSite; }
            set
            {
                if (_currentSite != value)
                {
                    _currentSite = value;
                    OnPropertyChanged(nameof(CurrentSite));
                    CurrentConflict = null;
                    Conflicts = null;
                }
            }
        }

        public ObservableCollection<SourceSiteDataModel> Sites
        {
            get { return _sites; }
            set
            {
                if (_sites != value)
                {
                    _sites = value;
                    OnPropertyChanged(nameof(Sites));
                }
            }
        }

        public ICommand SiteAddCommand
        {
            get { return _siteAddCommand; }
        }

        public ImportCustomPopupViewModel() : base()
        {
            _date = DateTime.Now;
        }

        /// <summary>
        /// Every item in each list is disposed except the currently selected one, which may still
        /// be referenced through Values["Item"] after the popup closes; the selections are then
        /// only dereferenced.
        /// </summary>
        protected override void OnDispose()
        {
            if (_sites != null)
            {
                foreach (var item in _sites)
                {
                    if (item != _currentSite)
                        item.Dispose();
                }
                _sites.Clear();
                _sites = null;
            }

            if (_equipements != null)
            {
                foreach (var item in _equipements)
                {
                    if (item != _currentEquipment)
                        item.Dispose();
                }
                _equipements.Clear();
                _equipements = null;
            }

            if (_conflicts != null)
            {
                foreach (var item in _conflicts)
                {
                    if (item != _currentConflict)
                        item.Dispose();
                }
                _conflicts.Clear();
                _conflicts = null;
            }

            _currentSite = null;
            _currentEquipment = null;
            _currentConflict = null;
        }

        protected override void OnInitializeCommand()
        {
            _equipmentAddCommand = new RelayCommand(OnEquipmentAddCommandExecute);
            _siteAddCommand = new RelayCommand(OnSiteAddCommandExecute);
        }

        /// <summary>
        /// Escape cancels and Enter validates, mirroring the dialog buttons.
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            _keyStates = [];
            _keyStates.Add(new KeyState(Key.Escape, CancelCommand));
            _keyStates.Add(new KeyState(Key.Enter, ValidateCommand));
            // The F1 and F2 bindings read the command fields directly, so OnInitializeCommand must
            // run before this method or these keys get null commands.
            _keyStates.Add(new KeyState(Key.F1, _siteAddCommand));
            _keyStates.Add(new KeyState(Key.F2, _equipmentAddCommand));
        }

        /// <summary>
        /// The finally block always ends the loading indicator; if LoadSites throws, equipments are
        /// not loaded at all and the error is shown instead.
        /// </summary>
        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                MainViewModel.Instance.LoadingStart();
                LoadSites(); 
                LoadEquipements();
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex, false); }
            finally { MainViewModel.Instance.LoadingEnd(); }
        }

        /// <summary>
        /// The method is async void, so the try block is what catches failures from the search or
        /// from the awaited question.
        /// </summary>
        protected override async void OnValidateCommandExecute(object parameter)
        {
            try
            {
                // A missing site or equipment is passed as a null ID.
                var list = MainViewModel.Instance.Source.Commands.NightSearch(_date, _currentSite?.ID, _currentEquipment?.ID);
                // With exactly one match the user chooses. Yes attaches to that night, No requests
                // a new one, and Cancel returns without closing so the selection can still be
                // edited.
                if (list.Count == 1)
                {
                    var response = await CoreMVVM.ShowQuestionAsync("Il existe déjà une nuit avec ses paramètres, voulez-vous rattacher cet import à cette nuit (Oui) ou en créer une nouvelle (Non) ?", true);
                    if (response == MessageBoxResult.Cancel)
                        return;
                    if (response == MessageBoxResult.Yes)
                        Values.Add("Item", new SourceNightDataModel(list[0], false));
                    else
                        Values.Add("Item", new object[] { _date, _currentSite, _currentEquipment });
                    Close(true);
                }
                else
                {
                    if (list.Count > 1)
                    {
                        // This branch runs on the second validate after conflicts were shown. An
                        // existing night, whose Creation flag is false, is returned. The leading
                        // entry, or no selection, falls back to a new night.
                        if (_conflicts != null)
                        {
                            if (_currentConflict != null && !_currentConflict.Creation)
                                Values.Add("Item", _currentConflict);
                            else
                                Values.Add("Item", new object[] { _date, _currentSite, _currentEquipment });
                            Close(true);
                        }
                        else
                        {
                            // The first entry, built from DateTime.Now, goes before the matches
                            // and is selected by default. For example, 3 matches give a list of 4
                            // with index 0 selected, and the popup stays open for the user to
                            // choose.
                            var conflicts = new List<SourceNightDataModel>
                            {
                                new SourceNightDataModel(DateTime.Now)
                            };
                            foreach (var item in list)
                                conflicts.Add(new SourceNightDataModel(item, false));
                            Conflicts = conflicts;
                            CurrentConflict = conflicts[0];
                        }
                    }
                    else
                    {
                        // With no match, the raw selection is returned so the caller creates a new
                        // night.
                        Values.Add("Item", new object[] { _date, _currentSite, _currentEquipment });
                        Close(true);
                    }
                }
            }
            catch (Exception e) { CoreMVVM.ShowError(e, false); }
        }

        /// <summary>
        /// Old items are disposed before the collection is replaced, except the selected one, which
        /// stays held by CurrentEquipment even though the new list holds fresh instances. Assigning
        /// Equipments raises its change notice, and then the new ObservableCollection is filled
        /// item by item.
        /// </summary>
        private void LoadEquipements()
        {
            if (_equipements != null)
                foreach (var item in _equipements)
                    if (item != _currentEquipment)
                        item.Dispose();
            Equipments = [];
            foreach (var item in MainViewModel.Instance.Source.Commands.EquipmentList())
                _equipements.Add(new SourceEquipmentDataModel(item));
        }

        private void LoadSites()
        {
            if (_sites != null)
                foreach (var item in _sites)
                    if (item != _currentSite)
                        item.Dispose();
            Sites = [];
            foreach (var item in MainViewModel.Instance.Source.Commands.SiteList())
                _sites.Add(new SourceSiteDataModel(item));
        }

        private void OnEquipmentAddCommandExecute(object parameter)
        {
            // PopupEquipmentClose is passed as the callback that runs when the quick-add popup
            // closes.
            try { MainViewModel.Instance.PopupOpen<QuickEquipmentPopupViewModel>(PopupEquipmentClose); }
            catch (Exception e) { CoreMVVM.ShowError(e, false); }
        }

        private void OnSiteAddCommandExecute(object parameter)
        {
            try { MainViewModel.Instance.PopupOpen<QuickSitePopupViewModel>(PopupSiteClose); }
            catch (Exception e) { CoreMVVM.ShowError(e, false); }
        }

        /// <summary>
        /// The list is reloaded only when the quick-add popup closed with a positive result.
        /// </summary>
        private void PopupEquipmentClose(PopupViewModel popup)
        {
            try
            {
                if (popup.Result)
                {
                    LoadEquipements();
                    // The "Equipment" value is unboxed as long, so any other boxed type throws and
                    // is shown by the catch below. FirstOrDefault yields null when the ID is not
                    // in the reloaded list, which clears the selection and, through the setter,
                    // the conflicts.
                    if (popup.Values.ContainsKey("Equipment"))
                        CurrentEquipment = _equipements.Where(p => p.ID == (long)popup.Values["Equipment"]).FirstOrDefault();
                }
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex, false); }
        }

        /// <summary>
        /// Same flow as PopupEquipmentClose, for sites and the "Site" key.
        /// </summary>
        private void PopupSiteClose(PopupViewModel popup)
        {
            try
            {
                if (popup.Result)
                {
                    LoadSites();
                    if (popup.Values.ContainsKey("Site"))
                        CurrentSite = _sites.Where(p => p.ID == (long)popup.Values["Site"]).FirstOrDefault();
                }
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex, false); }
        }
    }
}
