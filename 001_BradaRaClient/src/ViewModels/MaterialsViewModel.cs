/*
 * Backs a screen listing the user's equipment and filters, loaded from
 * `MainViewModel.Instance.Source.Commands` when the view is loaded. Rows are edited in place:
 * `Edit` opens a working copy in `Modify`, `Apply` commits it and `Discard` drops it, while add
 * commands put blank rows in the lists for the user to fill. Delete commands confirm with the
 * user, check how many records reference the item, then remove it from the store and the list. For
 * equipment, delete also erases its global bias and dark folders on disk. Two preset commands
 * insert or overwrite fixed Seestar equipment and filter values. The collections stay null until
 * the loaded handler runs, so every list command depends on that handler having filled them first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.ViewModels
{
    /// <summary>
    /// Sealed view model; the base class supplies `_keyStates`, the dispose hook and the loaded
    /// command that drives data loading here.
    /// </summary>
    public sealed class MaterialsViewModel : BaseViewModel
    {
        #region Attributes

        /// <summary>
        /// Null until `OnLoadedCommandExecute` runs and null again after `OnDispose`; handlers
        /// write to these fields directly, while the properties only carry change notification.
        /// </summary>
        private ObservableCollection<SourceFilterDataModel> _filters;
        private ObservableCollection<SourceEquipmentDataModel> _equipments;

        /// <summary>
        /// Created in `OnInitializeCommand`; the typed commands receive the row data model that the
        /// view passes as the command parameter.
        /// </summary>
        private RelayCommand _addEquipmentCommand;
        private RelayCommand _addFilterCommand;
        private RelayCommand _addSeestarEquipmentCommand;
        private RelayCommand _addSeestarFilterCommand;
        private RelayCommand _backCommand;
        private RelayCommand<SourceEquipmentDataModel> _cancelEquipmentCommand;
        private RelayCommand<SourceEquipmentDataModel> _saveEquipmentCommand;
        private RelayCommand<SourceEquipmentDataModel> _deleteEquipmentCommand;
        private RelayCommand<SourceEquipmentDataModel> _editEquipmentCommand;
        private RelayCommand<SourceFilterDataModel> _cancelFilterCommand;
        private RelayCommand<SourceFilterDataModel> _saveFilterCommand;
        private RelayCommand<SourceFilterDataModel> _deleteFilterCommand;
        private RelayCommand<SourceFilterDataModel> _editFilterCommand;

        #endregion

        #region Constructors

        public MaterialsViewModel()
            : base()
        {
        }

        #endregion

        #region Properties

        public ICommand AddEquipmentCommand
        {
            get
            {
                return _addEquipmentCommand;
            }
        }

        public ICommand AddFilterCommand
        {
            get
            {
                return _addFilterCommand;
            }
        }

        public ICommand AddSeestarEquipmentCommand
        {
            get
            {
                return _addSeestarEquipmentCommand;
            }
        }

        public ICommand AddSeestarFilterCommand
        {
            get
            {
                return _addSeestarFilterCommand;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return _backCommand;
            }
        }

        public ICommand CancelEquipmentCommand
        {
            get
            {
                return _cancelEquipmentCommand;
            }
        }

        public ICommand CancelFilterCommand
        {
            get
            {
                return _cancelFilterCommand;
            }
        }

        public ICommand DeleteEquipmentCommand
        {
            get
            {
                return _deleteEquipmentCommand;
            }
        }

        public ICommand DeleteFilterCommand
        {
            get
            {
                return _deleteFilterCommand;
            }
        }

        public ICommand EditEquipmentCommand
        {
            get
            {
                return _editEquipmentCommand;
            }
        }

        public ICommand EditFilterCommand
        {
            get
            {
                return _editFilterCommand;
            }
        }

        /// <summary>
        /// Private setter raises change notification only when a different collection instance is
        /// assigned, so the loaded handler's new collection reaches bindings once. Later adds and
        /// removes rely on `ObservableCollection` notifications.
        /// </summary>
        public ObservableCollection<SourceEquipmentDataModel> Equipments
        {
            get
            {
                return _equipments;
            }
            private set
            {
                if (_equipments != value)
                {
                    _equipments = value;
                    OnPropertyChanged("Equipments");
                }
            }
        }

        public ObservableCollection<SourceFilterDataModel> Filters
        {
            get
            {
                return _filters;
            }
            private set
            {
                if (_filters != value)
                {
                    _filters = value;
                    OnPropertyChanged("Filters");
                }
            }
        }

        public ICommand SaveEquipmentCommand
        {
            get
            {
                return _saveEquipmentCommand;
            }
        }

        public ICommand SaveFilterCommand
        {
            get
            {
                return _saveFilterCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes every row before clearing and nulling each list; after this, any list command
        /// would find null collections.
        /// </summary>
        protected override void OnDispose()
        {
            if (_filters != null)
            {
                foreach (SourceFilterDataModel item in _filters)
                {
                    item.Dispose();
                }
                _filters.Clear();
                _filters = null;
            }

            if (_equipments != null)
            {
                foreach (SourceEquipmentDataModel item in _equipments)
                {
                    item.Dispose();
                }
                _equipments.Clear();
                _equipments = null;
            }
        }

        /// <summary>
        /// Each handler is bound to one command. The key bindings capture these objects, so this
        /// must run before `OnInitializeKeyStates`.
        /// </summary>
        protected override void OnInitializeCommand()
        {
            _backCommand = new RelayCommand(OnBackCommandExecute);
            _addEquipmentCommand = new RelayCommand(OnAddEquipmentCommandExecute);
            _deleteEquipmentCommand = new RelayCommand<SourceEquipmentDataModel>(OnDeleteEquipmentCommandExecute);
            _saveEquipmentCommand = new RelayCommand<SourceEquipmentDataModel>(OnSaveEquipmentCommandExecute);
            _cancelEquipmentCommand = new RelayCommand<SourceEquipmentDataModel>(OnCancelEquipmentCommandExecute);
            _editEquipmentCommand = new RelayCommand<SourceEquipmentDataModel>(OnEditEquipmentCommandExecute);
            _addSeestarEquipmentCommand = new RelayCommand(OnAddSeestarEquipmentCommandExecute);

            _addFilterCommand = new RelayCommand(OnAddFilterCommandExecute);
            _deleteFilterCommand = new RelayCommand<SourceFilterDataModel>(OnDeleteFilterCommandExecute);
            _saveFilterCommand = new RelayCommand<SourceFilterDataModel>(OnSaveFilterCommandExecute);
            _cancelFilterCommand = new RelayCommand<SourceFilterDataModel>(OnCancelFilterCommandExecute);
            _editFilterCommand = new RelayCommand<SourceFilterDataModel>(OnEditFilterCommandExecute);
            _addSeestarFilterCommand = new RelayCommand(OnAddSeestarFilterCommandExecute);
        }

        /// <summary>
        /// Escape goes back, F1 and F2 add blank equipment and filter rows, and F3 and F4 run the
        /// Seestar presets. A command field that is still null at this point stays null in its
        /// binding.
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(Key.Escape, _backCommand));
            _keyStates.Add(new KeyState(Key.F1, _addEquipmentCommand));
            _keyStates.Add(new KeyState(Key.F2, _addFilterCommand));
            _keyStates.Add(new KeyState(Key.F3, _addSeestarEquipmentCommand));
            _keyStates.Add(new KeyState(Key.F4, _addSeestarFilterCommand));
        }

        /// <summary>
        /// Replaces both lists with fresh collections filled from the store, wrapping each record
        /// in a data model. `LoadingEnd` sits in `finally` so the loading state ends even on error.
        /// A failure partway leaves the lists holding the rows already added.
        /// </summary>
        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                MainViewModel.Instance.LoadingStart();

                // Equipments
                Equipments = new ObservableCollection<SourceEquipmentDataModel>();
                foreach (DataEquipment item in MainViewModel.Instance.Source.Commands.EquipmentList())
                {
                    _equipments.Add(new SourceEquipmentDataModel(item));
                }

                // Filters
                Filters = new ObservableCollection<SourceFilterDataModel>();
                foreach (DataFilter item in MainViewModel.Instance.Source.Commands.FilterList())
                {
                    _filters.Add(new SourceFilterDataModel(item));
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
            finally
            {
                MainViewModel.Instance.LoadingEnd();
            }
        }

        private void OnAddEquipmentCommandExecute(object parameter)
        {
            try
            {
                // New blank row goes to the top; saving commits it, and cancel removes it when its
                // `Creation` flag is set.
                _equipments.Insert(0, new SourceEquipmentDataModel());
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void OnAddFilterCommandExecute(object parameter)
        {
            try
            {
                // Same as equipment: a blank filter row at the top, kept or dropped by save and
                // cancel.
                _filters.Insert(0, new SourceFilterDataModel());
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Stops at the first row flagged `DefaultSeestar`. If one exists, it overwrites that row's
        /// values after confirmation and returns. If none exists, it creates a new record in the
        /// store and appends it to the end of the list. Async void, so exceptions after the await
        /// are only reported through the catch.
        /// </summary>
        private async void OnAddSeestarEquipmentCommandExecute(object parameter)
        {
            try
            {
                foreach (SourceEquipmentDataModel equipment in _equipments)
                {
                    if (equipment.DefaultSeestar)
                    {
                        // Any answer other than Yes leaves the existing row untouched.
                        MessageBoxResult result = await CoreMVVM.ShowQuestionAsync("L'équipement Seestar existe déjà, voulez-vous remplacer les informations ?", false);
                        if (result != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        // `Edit` must come first so `Modify` holds a working copy; `Apply` then
                        // commits the preset values the same way a manual save would.
                        equipment.Edit();
                        equipment.Modify.DefaultSeestar = true;
                        equipment.Modify.Name = "Seestar";
                        equipment.Modify.Tube = "Ouv. 50mm / FL 250mm (f/5)";
                        equipment.Modify.System = "ASIAir";
                        equipment.Modify.Guide = "Interne";
                        equipment.Modify.GuideCamera = "Sony IMX462 (2,1 MPx)";
                        equipment.Modify.Camera = "Sony IMX462 (2,1 MPx)";
                        equipment.Modify.Mount = "Alt-Azimuth";
                        equipment.Apply();

                        // Runs only after the overwrite; the return below prevents a second
                        // Seestar record from being created.
                        MainViewModel.Instance.Notification("Modification Equipement", "La modificaiton des informations du Seestar a vos équipements a été effectué avec succès.");
                        return;
                    }
                }

                // This local object only gathers the preset values to pass to `EquipmentAdd`. It
                // is replaced by the record the store returns, whose values then build the row.
                DataEquipment data = new DataEquipment();
                data.DefaultSeestar = true;
                data.Name = "Seestar";
                data.Tube = "Ouv. 50mm / FL 250mm (f/5)";
                data.System = "ASIAir";
                data.Guide = "Interne";
                data.GuideCamera = "Sony IMX462 (2,1 MPx)";
                data.Camera = "Sony IMX462 (2,1 MPx)";
                data.Mount = "Alt-Azimuth";
                data = MainViewModel.Instance.Source.Commands.EquipmentAdd(data.Name, data.Tube, data.Camera, data.Guide, data.GuideCamera, data.Mount, data.System, false, true);

                SourceEquipmentDataModel model = new SourceEquipmentDataModel(data);
                _equipments.Add(model);

                MainViewModel.Instance.Notification("Ajout Equipement", "L'ajout du Seestar a vos équipements a été effectué avec succès.");
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Adds the two Seestar filters by code, each only if no row with that code is present, so
        /// running it twice adds nothing. The success notification shows even when both already
        /// existed.
        /// </summary>
        private void OnAddSeestarFilterCommandExecute(object parameter)
        {
            try
            {
                // Matching here is exact and case-sensitive, unlike the case-insensitive duplicate
                // check in `OnSaveFilterCommandExecute`.
                SourceFilterDataModel filterCutIR = _filters.Where(p => p.Code == "IRCUT").FirstOrDefault();
                SourceFilterDataModel filterLP = _filters.Where(p => p.Code == "LP").FirstOrDefault();

                if (filterCutIR == null)
                {
                    DataFilter data = new DataFilter();
                    data.Code = "IRCUT";
                    data.Name = "UV/IR Cut";
                    // The store's returned record, not the local one, is wrapped and appended to
                    // the end of the list.
                    data = MainViewModel.Instance.Source.Commands.FilterAdd(data.Code, data.Name);

                    filterCutIR = new SourceFilterDataModel(data);
                    _filters.Add(filterCutIR);
                }

                if (filterLP == null)
                {
                    DataFilter data = new DataFilter();
                    data.Code = "LP";
                    data.Name = "Light Pollution";
                    data = MainViewModel.Instance.Source.Commands.FilterAdd(data.Code, data.Name);

                    filterLP = new SourceFilterDataModel(data);
                    _filters.Add(filterLP);
                }

                MainViewModel.Instance.Notification("Ajout Fitlre", "L'ajout des filtres du Seestar a été effectué avec succès.");
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Navigates away by swapping the main content for a new home view model.
        /// </summary>
        private void OnBackCommandExecute(object parameter)
        {
            try
            {
                MainViewModel.Instance.Content = new HomeViewModel();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Null parameter is ignored. `Discard` drops pending edits; a row still marked `Creation`
        /// was never stored, so it is removed from the list as well.
        /// </summary>
        private void OnCancelEquipmentCommandExecute(SourceEquipmentDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                parameter.Discard();

                if (parameter.Creation)
                {
                    _equipments.Remove(parameter);
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Same cancel rules as equipment: discard edits, and drop the row entirely if it is still
        /// a creation.
        /// </summary>
        private void OnCancelFilterCommandExecute(SourceFilterDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                parameter.Discard();

                if (parameter.Creation)
                {
                    _filters.Remove(parameter);
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Two-step confirmation. The user first confirms the delete; if `EquipmentAttached`
        /// reports references, the user confirms a second time. Files go first, then the store
        /// record, the list row, and empty-folder cleanup. Any exception stops the sequence where
        /// it happened.
        /// </summary>
        private async void OnDeleteEquipmentCommandExecute(SourceEquipmentDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                MessageBoxResult result = await CoreMVVM.ShowQuestionAsync("Etes-vous sûr de vouloir supprimer l'équipement '" + parameter.Name + "' ?", false);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                // The count covers nights, global bias and global dark records; zero skips the
                // second prompt.
                long attached = MainViewModel.Instance.Source.Commands.EquipmentAttached(parameter.ID);
                if (attached > 0)
                {
                    result = await CoreMVVM.ShowQuestionAsync("L'équipement '" + parameter.Name + "' est rattaché à " + attached.ToString() + " élément(s) (Nuit, Global Bias, Global Dark).\r\n\r\nATTENTION : Si il est rattaché à une Global Bias ou Glboal Dark, TOUS LES FICHIERS SERONT SUPPRIMES !!!!\r\n\r\nVoulez-vous vraiment le supprimer ?", false);
                    if (result != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                // Travail
                // Global Bias
                string pathFiles = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Global", "Bias", parameter.ID.ToString());
                if (Directory.Exists(pathFiles))
                {
                    Directory.Delete(pathFiles, true);
                }

                // Global Dark
                pathFiles = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Global", "Dark", parameter.ID.ToString());
                if (Directory.Exists(pathFiles))
                {
                    Directory.Delete(pathFiles, true);
                }

                // The same two folders are also erased under `PathSave`, but only when
                // `AutoSavePossible` reports the save location usable.
                if (MainViewModel.Instance.Settings.AutoSavePossible())
                {
                    // Bias
                    pathFiles = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathSave, "Global", "Bias", parameter.ID.ToString());
                    if (Directory.Exists(pathFiles))
                    {
                        Directory.Delete(pathFiles, true);
                    }

                    // Dark
                    pathFiles = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathSave, "Global", "Dark", parameter.ID.ToString());
                    if (Directory.Exists(pathFiles))
                    {
                        Directory.Delete(pathFiles, true);
                    }
                }
                // Fin Travail

                MainViewModel.Instance.Source.Commands.EquipmentDelete(parameter.ID);
                // The row leaves the list only after `EquipmentDelete` returns, so a store failure
                // keeps it visible.
                _equipments.Remove(parameter);
                MainViewModel.Instance.AutoEmptyDirs();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Filters are identified in the store by `Code` rather than an ID, and no files are
        /// removed for them. References are counted in lights and mosaics.
        /// </summary>
        private async void OnDeleteFilterCommandExecute(SourceFilterDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                MessageBoxResult result = await CoreMVVM.ShowQuestionAsync("Etes-vous sûr de vouloir supprimer le filtre '" + parameter.Name + "' ?", false);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                long attached = MainViewModel.Instance.Source.Commands.FilterAttached(parameter.Code);
                if (attached > 0)
                {
                    result = await CoreMVVM.ShowQuestionAsync("Le filtre '" + parameter.Name + "' est rattaché à " + attached.ToString() + " élément(s) (Light, Mosaic).\r\nVoulez-vous vraiment le supprimer ?", false);
                    if (result != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                // Store delete precedes list removal, mirroring equipment deletion.
                MainViewModel.Instance.Source.Commands.FilterDelete(parameter.Code);
                _filters.Remove(parameter);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Null is ignored; otherwise the row enters edit mode, and save or cancel later ends it.
        /// </summary>
        private void OnEditEquipmentCommandExecute(SourceEquipmentDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                parameter.Edit();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void OnEditFilterCommandExecute(SourceFilterDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                parameter.Edit();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Only a non-blank `Modify.Name` is required; blank or whitespace-only names show a
        /// warning and keep the row in edit mode. Other fields are committed as entered.
        /// </summary>
        private void OnSaveEquipmentCommandExecute(SourceEquipmentDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(parameter.Modify.Name))
                {
                    CoreMVVM.ShowWarning("Vous devez saisir un nom pour l'équipement.");
                    return;
                }

                parameter.Apply();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Requires a non-blank code, then a non-blank name, each with its own warning. Only new
        /// rows are checked for duplicate codes before `Apply` commits the edit.
        /// </summary>
        private void OnSaveFilterCommandExecute(SourceFilterDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(parameter.Modify.Code))
                {
                    CoreMVVM.ShowWarning("Vous devez saisir un code pour le filtre.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(parameter.Modify.Name))
                {
                    CoreMVVM.ShowWarning("Vous devez saisir un nom pour le filtre.");
                    return;
                }

                // Rows that already exist skip this check, so changing an existing filter's code
                // is not compared with the others here.
                if (parameter.Creation)
                {
                    foreach (SourceFilterDataModel item in _filters)
                    {
                        // Compares case-insensitively against the committed `Code` of every other
                        // row, skipping rows with blank codes. Example: an existing `LP` row
                        // blocks a new row coded `lp`, and the row stays open.
                        if (item != parameter && !string.IsNullOrWhiteSpace(item.Code) && parameter.Modify != null && !string.IsNullOrWhiteSpace(parameter.Modify.Code) && item.Code.ToLower() == parameter.Modify.Code.ToLower())
                        {
                            CoreMVVM.ShowWarning("Le code filtre '" + parameter.Modify.Code + "' existe déjà.");
                            return;
                        }
                    }
                }

                parameter.Apply();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion
    }
}
