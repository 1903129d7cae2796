/*
 * Backs a site-management screen with a map view. It loads the site list from
 * MainViewModel.Instance.Source into an observable collection of SourceSiteDataModel, and exposes
 * commands to add, edit, save, cancel and delete entries and to open an import/export popup.
 * Per-item commands receive the site as their parameter and work on its Modify copy through Edit,
 * Apply and Discard. Deletion calls the source commands directly and then drops the item from the
 * list. The list is rebuilt by the loaded hook and again after a successful import, and each
 * command catches its own exceptions and reports them through CoreMVVM.ShowError.
 */
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
    public sealed class SiteManagmentViewModel : Core.BaseViewModel
    {
        //****************************************************************
        // Fields
        //****************************************************************
        private double _zoom = 12;
        /// <summary>
        /// Initial map center. The constructor assigns the same value again.
        /// </summary>
        private Location _center = new Location(45.2719444, 5.85888888);
        /// <summary>
        /// Null until the first load and again after OnDispose, so any code that dereferences it
        /// with ! throws in those states.
        /// </summary>
        private ObservableCollection<SourceSiteDataModel>? _sites;

        //****************************************************************
        // Commands
        //****************************************************************
        private RelayCommand? _addCommand;
        private RelayCommand? _importCommand;
        private RelayCommand? _exportCommand;
        private RelayCommand? _backCommand;
        private RelayCommand<SourceSiteDataModel>? _cancelCommand;
        private RelayCommand<SourceSiteDataModel>? _saveCommand;
        private RelayCommand<SourceSiteDataModel>? _deleteCommand;
        private RelayCommand<SourceSiteDataModel>? _editCommand;

        //****************************************************************
        // Properties
        //****************************************************************
        public ICommand AddCommand { get { return _addCommand!; } }
        public ICommand BackCommand { get { return _backCommand!; } }
        public ICommand CancelCommand { get { return _cancelCommand!; } }
        public Location Center
        {
            get { return _center; }
            set { if (_center != value ) { _center = value; OnPropertyChanged(); } }
        }
        public ICommand DeleteCommand { get { return _deleteCommand!; } }
        public ICommand EditCommand { get { return _editCommand!; } }
        public ICommand ExportCommand { get { return _exportCommand!; } }
        public ICommand ImportCommand { get { return _importCommand!; } }
        public ICommand SaveCommand { get { return _saveCommand!; } }
        /// <summary>
        /// The setter only raises a notification when the collection reference changes. Adding or
        /// removing items is reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<SourceSiteDataModel>? Sites { get { return _sites; } private set { if ( _sites != value ) { _sites = value; OnPropertyChanged(); } } }
        public double Zoom
        {
            get { return _zoom; }
            set { if ( _zoom != value ) { _zoom = value; OnPropertyChanged(); } }
        }

        //****************************************************************
        // Constructor
        //****************************************************************
        public SiteManagmentViewModel()
        {
            _zoom = 12;
            _center = new Location(45.2719444, 5.85888888);
        }

        //****************************************************************
        // Core methodes
        //****************************************************************
        protected override void OnDispose()
        {
            // Disposes every site model before clearing the list and dropping the reference, so no
            // item outlives the view model undisposed.
            if ( _sites != null )
            {
                foreach ( SourceSiteDataModel data in _sites) data.Dispose();
                _sites.Clear();
                _sites = null;
            }
        }
        protected override void OnInitializeCommand()
        {
            _addCommand = new RelayCommand(OnAddCommandExecute);
            _backCommand = new RelayCommand(OnBackCommandExecute);
            _deleteCommand = new RelayCommand<SourceSiteDataModel>(OnDeleteCommandExecute);
            _saveCommand = new RelayCommand<SourceSiteDataModel>(OnSaveCommandExecute);
            _cancelCommand = new RelayCommand<SourceSiteDataModel>(OnCancelCommandExecute);
            _editCommand = new RelayCommand<SourceSiteDataModel>(OnEditCommandExecute);
            _exportCommand = new RelayCommand(OnExportCommandExecute);
            _importCommand = new RelayCommand(OnImportCommandExecute);
        }
        protected override void OnInitializeKeyStates()
        {
            // Maps Escape to back, F1 to add, F11 to import and F12 to export. The ! operators
            // assume OnInitializeCommand has already filled these command fields.
            _keyStates = new List<KeyState>
                {
                    new KeyState(Key.Escape, _backCommand!),
                    new KeyState(Key.F1, _addCommand!),
                    new KeyState(Key.F11, _importCommand!),
                    new KeyState(Key.F12, _exportCommand!)
                };
        }
        protected override void OnLoadedCommandExecute(object? parameter)
        {
            try
            {
                // LoadingEnd sits in the finally block, so the loading indicator is released even
                // when SiteList throws.
                MainViewModel.Instance.LoadingStart();
                // Old models are disposed before the collection is replaced, because a reload
                // would otherwise leave them undisposed.
                if ( _sites != null ) foreach ( SourceSiteDataModel data in _sites) data.Dispose();
                // The field is assigned directly, which bypasses the Sites setter, so the explicit
                // OnPropertyChanged below is what tells the view about the new collection.
                _sites = new ObservableCollection<SourceSiteDataModel>();
                Common.SourceData.DataSite[] sites = MainViewModel.Instance.Source.Commands.SiteList().ToArray();
                foreach ( Common.SourceData.DataSite site in sites ) _sites.Add(new SourceSiteDataModel(site));
                OnPropertyChanged(nameof(Sites));
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
            finally { MainViewModel.Instance.LoadingEnd(); }
        }

        //****************************************************************
        // Private methodes
        //****************************************************************
        private void OnAddCommandExecute(object? parameter)
        {
            try
            {
                // A blank model is inserted at index 0 so it appears at the top. If no load has
                // happened yet, Sites is null and the resulting exception is shown as an error.
                Sites!.Insert(0, new SourceSiteDataModel());
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnBackCommandExecute(object? parameter)
        {
            try
            {
                MainViewModel.Instance.Content = new HomeViewModel();
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnCancelCommandExecute(SourceSiteDataModel? parameter)
        {
            try
            {
                if ( parameter is null ) return;
                // Discard runs first. An entry still flagged as Creation has no stored
                // counterpart, so cancelling it removes the row instead of leaving an empty site.
                parameter.Discard();
                if (parameter.Creation) _sites!.Remove(parameter);
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        /// <summary>
        /// The method is async void because command handlers return nothing. Exceptions raised
        /// after each await are still caught by the try block inside it.
        /// </summary>
        private async void OnDeleteCommandExecute(SourceSiteDataModel? parameter)
        {
            try
            {
                if ( parameter is null ) return;
                if ( await CoreMVVM.ShowQuestionAsync("Etes-vous sûr de vouloir supprimer le site '" + parameter.Name + "' ?") != MessageBoxResult.Yes ) return;
                // SiteAttached returns how many nights reference this site. When it is 1 or more,
                // a second confirmation naming that count is required before the source delete
                // runs.
                long attach = MainViewModel.Instance.Source.Commands.SiteAttached(parameter.ID);
                if ( attach > 0 )
                {
                    if ( await CoreMVVM.ShowQuestionAsync("Le site '" + parameter.Name + "' est rattaché à " + attach.ToString() + " nuit(s).\r\nVoulez-vous vraiment le supprimer ?") != MessageBoxResult.Yes ) return;
                }
                // The store is deleted first and the local row removed after, so a failing
                // SiteDelete leaves the row visible.
                MainViewModel.Instance.Source.Commands.SiteDelete(parameter.ID);
                _sites!.Remove(parameter);
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnExportCommandExecute(object? parameter)
        {
            try
            {
                // Export passes false as the popup argument and no close callback, because nothing
                // needs reloading afterwards.
                MainViewModel.Instance.PopupOpen<SiteImportExportPopupViewModel>(null, new object[] { false });
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnImportCommandExecute(object? parameter)
        {
            try
            {
                // Import passes true and registers PopupSiteClose, so the list is reloaded once
                // the popup closes with a positive result.
                MainViewModel.Instance.PopupOpen<SiteImportExportPopupViewModel>(PopupSiteClose, new object[] { true });
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnEditCommandExecute(SourceSiteDataModel? parameter)
        {
            try
            {
                if ( parameter is null ) return;
                parameter.Edit();
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnSaveCommandExecute(SourceSiteDataModel? parameter)
        {
            try
            {
                if ( parameter is null) return;
                // Validation happens in order: name, then latitude, then longitude. The first
                // failure shows a warning and returns without calling Apply. A null Modify throws
                // here and is reported as an error.
                if ( string.IsNullOrWhiteSpace(parameter.Modify!.Name) )
                {
                    CoreMVVM.ShowWarning("Vous devez saisir un nom pour le site.");
                    return;
                }
                // Bounds are inclusive: latitude 90 passes, while 90.5 or -91 is rejected.
                if ( parameter.Modify.Latitude < -90 || parameter.Modify.Latitude > 90 )
                {
                    CoreMVVM.ShowWarning("La valeur de latitude n'est pas correcte.");
                    return;
                }
                // Longitude -180 and 180 both pass, while 180.1 is rejected.
                if ( parameter.Modify.Longitude < -180 || parameter.Modify.Longitude > 180 )
                {
                    CoreMVVM.ShowWarning("La valeur de longitude n'est pas correcte.");
                    return;
                }
                parameter.Apply();
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void PopupSiteClose(PopupViewModel popup)
        {
            try
            {
                // A popup closed without a positive Result leaves the current list untouched.
                if ( popup.Result ) OnLoadedCommandExecute(null);
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }

        //****************************************************************
        // Public methodes
        //****************************************************************
        public void SetLocation(double latitude, double longitude)
        {
            try
            {
                // Writes the coordinates to every site whose Modify copy is not null. Sites
                // without one are skipped, and nothing is applied until Save runs.
                foreach ( SourceSiteDataModel data in _sites! )
                {
                    if ( data.Modify is not null )
                    {
                        data.Modify.Latitude = latitude;
                        data.Modify.Longitude = longitude;
                    }
                }
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
    }
}
