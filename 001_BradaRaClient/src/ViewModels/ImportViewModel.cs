/*
 * Gathers import sources on one page before they are imported. Each add command asks for a
 * directory, reads the recognised files through ReadFiles, and drops files already on the page or
 * excluded by the settings. It then groups the rest into sources: one per night for ASIAir and
 * Seestar, one for a custom or global import. The sources are merged into a new sorted Sources
 * list. Current and Selection drive the tree: setting Current resets Selection to that source, and
 * each change of Selection raises Files, which GetFiles computes recursively. The page disposes a
 * source when it is removed, when it is imported, when it turns out empty, or when the page itself
 * is disposed. Work that must happen after a popup lives in that popup's close callback.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Imports;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.Models;
using BradaRa.Client.Models.SourceManager;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;
using BradaRa.Common.SourceData;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
    /// <summary>
    /// ViewModel de la page d'import : les sources (nuits ASIAir ou Seestar, import personnalisé, bias et darks globaux) à importer.
    /// </summary>
    public sealed class ImportViewModel : BaseViewModel
    {
        #region Fields

        private ImportSourceDataModel _current;
        private IImport _selection;
        /// <summary>
        /// Replaced by a new list on every change instead of being changed in place, so the Sources
        /// binding always receives a new reference. It is null only after OnDispose.
        /// </summary>
        private List<ImportSourceDataModel> _sources;
        private RelayCommand _asiairCommand;
        private RelayCommand _backCommand;
        private RelayCommand _customCommand;
        private RelayCommand _editCommand;
        private RelayCommand _globalCommand;
        private RelayCommand _importCommand;
        private RelayCommand _seestarCommand;
        private RelayCommand<ImportSourceDataModel> _modifyCommand;
        private RelayCommand<ImportSourceDataModel> _removeCommand;

        #endregion

        #region Properties

        public ICommand ASIAirCommand => _asiairCommand;

        public ICommand BackCommand => _backCommand;

        /// <summary>
        /// Source affichée, dont l'arbre des fichiers est visible.
        /// </summary>
        public ImportSourceDataModel Current
        {
            get => _current;
            set
            {
                if (_current != value)
                {
                    _current = value;
                    OnPropertyChanged(nameof(Current));
                    // The tree selection falls back to the source's root, so Files then lists
                    // every file of the source. Setting Current to null clears Selection, and
                    // Files becomes empty.
                    Selection = _current;
                }
            }
        }

        public ICommand CustomCommand => _customCommand;

        public ICommand EditCommand => _editCommand;

        /// <summary>
        /// Fichiers sous le noeud choisi, quel que soit son type.
        /// </summary>
        public List<ImportFileDataModel> Files => GetFiles(_selection).ToList();

        public ICommand GlobalCommand => _globalCommand;

        public ICommand ImportCommand => _importCommand;

        public ICommand ModifyCommand => _modifyCommand;

        public ICommand RemoveCommand => _removeCommand;

        public ICommand SeestarCommand => _seestarCommand;

        /// <summary>
        /// Noeud choisi dans l'arbre de la source affichée.
        /// </summary>
        public IImport Selection
        {
            get => _selection;
            set
            {
                if (_selection != value)
                {
                    _selection = value;
                    OnPropertyChanged(nameof(Selection));
                    // Files depends only on Selection, so both names are raised together.
                    OnPropertyChanged(nameof(Files));
                }
            }
        }

        public AppSettingsDataModel Settings => MainViewModel.Instance.Settings;

        public List<ImportSourceDataModel> Sources
        {
            get => _sources;
            private set
            {
                if (_sources != value)
                {
                    _sources = value;
                    OnPropertyChanged(nameof(Sources));
                }
            }
        }

        #endregion

        #region Constructors

        public ImportViewModel()
        {
            // Must exist before any command runs, because AddSources, ReadFiles and the import
            // command read it directly.
            _sources = new List<ImportSourceDataModel>();
        }

        #endregion

        #region Methods

        protected override void OnDispose()
        {
            _current = null;
            _selection = null;
            if (_sources != null)
            {
                foreach (ImportSourceDataModel source in _sources)
                {
                    source.Dispose();
                }
                _sources.Clear();
                _sources = null;
            }
        }

        /// <summary>
        /// Called from the CoreMVVM constructor, before this class's constructor body assigns
        /// _sources.
        /// </summary>
        protected override void OnInitializeCommand()
        {
            _backCommand = new RelayCommand(OnBackCommandExecute);
            _asiairCommand = new RelayCommand(p => AddDevice(ImportSourceTypes.ASIAir));
            _seestarCommand = new RelayCommand(p => AddDevice(ImportSourceTypes.Seestar));
            _customCommand = new RelayCommand(OnCustomCommandExecute);
            _globalCommand = new RelayCommand(OnGlobalCommandExecute);
            _editCommand = new RelayCommand(OnEditCommandExecute);
            _importCommand = new RelayCommand(OnImportCommandExecute);
            _modifyCommand = new RelayCommand<ImportSourceDataModel>(OnModifyCommandExecute);
            _removeCommand = new RelayCommand<ImportSourceDataModel>(OnRemoveCommandExecute);
        }

        protected override void OnInitializeKeyStates()
        {
            // Escape goes back and F1 to F6 run the six toolbar actions. Modify and Remove need a
            // source as their parameter, so they have no key.
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(Key.Escape, _backCommand));
            _keyStates.Add(new KeyState(Key.F1, _asiairCommand));
            _keyStates.Add(new KeyState(Key.F2, _seestarCommand));
            _keyStates.Add(new KeyState(Key.F3, _customCommand));
            _keyStates.Add(new KeyState(Key.F4, _globalCommand));
            _keyStates.Add(new KeyState(Key.F5, _editCommand));
            _keyStates.Add(new KeyState(Key.F6, _importCommand));
        }

        /// <summary>
        /// Nuits d'un ASIAir ou d'un Seestar : une source par nuit, sur l'équipement par défaut de l'appareil.
        /// </summary>
        private async void AddDevice(ImportSourceTypes type)
        {
            try
            {
                string path = ChooseDirectory(type == ImportSourceTypes.ASIAir ? "Répertoire de l'ASIAir..." : "Répertoire du Seestar (MyWorks)...");
                if (path == null)
                {
                    return;
                }

                MainViewModel.Instance.LoadingStart();
                try
                {
                    // ASIAir files go to the equipment flagged Default and Seestar files to the
                    // one flagged DefaultSeestar. If neither exists, equipment is null and
                    // GetNight receives null.
                    DataEquipment equipment = MainViewModel.Instance.Source.Commands.EquipmentList().FirstOrDefault(p => type == ImportSourceTypes.ASIAir ? p.Default : p.DefaultSeestar);
                    List<ImportFileDataModel> files = await ReadFiles(type, path);
                    // ByNight groups the files by night date, turns each date into a night through
                    // GetNight, and returns through rejects the target names it could not place.
                    AddSources(ImportSourceDataModel.ByNight(type, files, date => GetNight(date, equipment), out List<string> rejects));
                    OpenRejects(rejects);
                }
                finally
                {
                    // In a finally block, so the loading indicator ends even when reading throws.
                    // The outer catch then shows the error.
                    MainViewModel.Instance.LoadingEnd();
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void AddSources(List<ImportSourceDataModel> added)
        {
            // An empty list only produces this message and leaves Sources unchanged. The custom
            // and global paths rely on this to report that nothing was found.
            if (added.Count == 0)
            {
                CoreMVVM.ShowInformation("Aucun nouveau fichier à importer dans ce répertoire.");
                return;
            }

            List<ImportSourceDataModel> sources = _sources.Concat(added).ToList();
            // Sorting with no comparer relies on ImportSourceDataModel's own ordering.
            sources.Sort();
            Sources = sources;
            // The first added source becomes Current, which also selects its root in the tree.
            Current = added[0];
        }

        private static string ChooseDirectory(string title)
        {
            OpenFolderDialog dialog = new OpenFolderDialog { Title = title };
            // ShowDialog returns a bool?, and only true (not false or null) gives back the chosen
            // folder.
            return dialog.ShowDialog() == true ? dialog.FolderName : null;
        }

        /// <summary>
        /// Nouvelle nuit, en attente jusqu'à l'import (mode transitif).
        /// </summary>
        private static SourceNightDataModel CreateNight(DateTime date, SourceSiteDataModel site, SourceEquipmentDataModel equipment)
        {
            SourceNightDataModel night = new SourceNightDataModel(date);
            night.Discard();
            night.TransitiveMode = true;
            night.Site = site;
            night.Equipment = equipment;
            return night;
        }

        /// <summary>
        /// Fichiers sous un noeud de l'arbre d'import.
        /// </summary>
        private static IEnumerable<ImportFileDataModel> GetFiles(IImport node)
        {
            // Walks down the tree: a source goes to its categories, a category or target to its
            // own files plus its nested items, a mosaic to its poses, and a pose to its files. For
            // example, a target with 2 direct files and one mosaic of two poses with 3 files each
            // yields 8 files.
            switch (node)
            {
                case ImportFileDataModel file:
                    return new[] { file };
                case ImportSourceDataModel source:
                    return source.Categories.SelectMany(GetFiles);
                case ImportCategoryDataModel category:
                    return category.Files.Concat(category.Items.SelectMany(GetFiles));
                case ImportTargetDataModel target:
                    return target.Files.Concat(target.Items.SelectMany(GetFiles));
                case ImportMosaicDataModel mosaic:
                    return mosaic.Poses.SelectMany(GetFiles);
                case ImportPoseDataModel pose:
                    return pose.Files;
            }
            // A null node, or a node of any other type, yields no files.
            return Enumerable.Empty<ImportFileDataModel>();
        }

        /// <summary>
        /// La nuit de cette date sur l'équipement si elle existe, sinon une nouvelle.
        /// </summary>
        private static SourceNightDataModel GetNight(DateTime date, DataEquipment equipment)
        {
            // Searches a range of one day, from the date to the same date, for the given equipment
            // and takes the first match.
            DataNight night = MainViewModel.Instance.Source.Commands.NightSearch(date, date, null, equipment?.ID, null, null).FirstOrDefault();
            if (night != null)
            {
                return new SourceNightDataModel(night, false);
            }
            // A new night gets no site. The equipment is wrapped only when one was found.
            return CreateNight(date, null, equipment == null ? null : new SourceEquipmentDataModel(equipment));
        }

        /// <summary>
        /// Fichier déjà référencé dans la source.
        /// </summary>
        private static bool IsImported(ImportFileDataModel file)
        {
            DatabaseCommands commands = MainViewModel.Instance.Source.Commands;
            // Images are checked against results. Other files are checked by source type, and bias
            // and darks are also checked against the global tables, so calibrations that were
            // imported globally count as already imported. Any other type is checked against
            // lights and mosaics.
            if (file.MediaType == MediaType.Image)
            {
                return commands.ResultDetailByFile(file.Name) != null;
            }
            return file.SourceType switch
            {
                SourceTypes.Bias => commands.FileBiasDetailByFile(file.Name) != null || commands.GlobalBiasDetailByFile(file.Name) != null,
                SourceTypes.Dark => commands.FileDarkDetailByFile(file.Name) != null || commands.GlobalDarkDetailByFile(file.Name) != null,
                SourceTypes.Flat => commands.FileFlatDetailByFile(file.Name) != null,
                SourceTypes.Video => commands.FileVideoDetailByFile(file.Name) != null,
                _ => commands.FileLightDetailByFile(file.Name) != null || commands.FileMosaicDetailByFile(file.Name) != null,
            };
        }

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

        private void OnCustomCommandExecute(object parameter)
        {
            try
            {
                string path = ChooseDirectory("Répertoire des fichiers à importer...");
                if (path != null)
                {
                    // The chosen path is captured by the close callback, and the popup collects
                    // the night.
                    MainViewModel.Instance.PopupOpen<ImportCustomPopupViewModel>(popup => PopupCustomClose(popup, path));
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void OnEditCommandExecute(object parameter)
        {
            try
            {
                // Editing needs both a source and a node of its tree.
                if (_current == null || _selection == null)
                {
                    return;
                }

                // Les fichiers cochés du noeud, tous s'il n'y en a pas
                List<ImportFileDataModel> files = GetFiles(_selection).ToList();
                List<ImportFileDataModel> selected = files.Where(p => p.IsSelected).ToList();
                // On close the popup only triggers a refresh of Files, so the edits show. It
                // receives the current source, the node and the files to edit.
                MainViewModel.Instance.PopupOpen<ImportFilesEditPopupViewModel>(popup => OnPropertyChanged(nameof(Files)), _current, _selection, selected.Count > 0 ? selected : files);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private async void OnGlobalCommandExecute(object parameter)
        {
            try
            {
                string path = ChooseDirectory("Répertoire des bias et darks globaux...");
                if (path == null)
                {
                    return;
                }

                // Created before reading, so the files can be added to it. It is disposed below if
                // it stays empty.
                ImportSourceDataModel source = new ImportSourceDataModel(ImportSourceTypes.Global);
                MainViewModel.Instance.LoadingStart();
                try
                {
                    foreach (ImportFileDataModel file in await ReadFiles(ImportSourceTypes.Global, path))
                    {
                        source.Add(file);
                    }
                    // Called once, after every file has been added.
                    source.Refresh();
                }
                finally
                {
                    MainViewModel.Instance.LoadingEnd();
                }

                if (source.TotalFiles == 0)
                {
                    source.Dispose();
                    // Called with an empty list only to show the "no new file" message.
                    AddSources(new List<ImportSourceDataModel>());
                    return;
                }

                // L'équipement des bias et darks globaux est choisi avant l'ajout de la source
                MainViewModel.Instance.PopupOpen<ImportGlobalEquipementPopupViewModel>(PopupGlobalClose, null, source);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void OnImportCommandExecute(object parameter)
        {
            try
            {
                // With no sources the command does nothing. The popup gets a copy, so anything it
                // does to its list leaves _sources untouched.
                if (_sources.Count > 0)
                {
                    MainViewModel.Instance.PopupOpen<ImportPopupViewModel>(PopupImportClose, new List<ImportSourceDataModel>(_sources));
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void OnModifyCommandExecute(ImportSourceDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                // For a global source, the equipment popup is reopened with its current equipment,
                // and PopupGlobalClose then finds the source already on the page and only updates
                // it. For a night source, the night is edited in place with no close callback.
                if (parameter.IsGlobal)
                {
                    MainViewModel.Instance.PopupOpen<ImportGlobalEquipementPopupViewModel>(PopupGlobalClose, parameter.Equipment, parameter);
                }
                else
                {
                    MainViewModel.Instance.PopupOpen<QuickNightPopupViewModel>(null, parameter.Night);
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void OnRemoveCommandExecute(ImportSourceDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                // Clearing Current first means the tree stops showing the source before it is
                // disposed.
                if (_current == parameter)
                {
                    Current = null;
                }
                Sources = _sources.Where(p => p != parameter).ToList();
                parameter.Dispose();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Cibles inconnues du référentiel, dont les fichiers restent hors de l'import.
        /// </summary>
        private static void OpenRejects(List<string> rejects)
        {
            if (rejects.Count > 0)
            {
                MainViewModel.Instance.PopupOpen<RejectPopupViewModel>(null, rejects);
            }
        }

        /// <summary>
        /// When the popup is cancelled, the method returns before any file is read.
        /// </summary>
        private async void PopupCustomClose(PopupViewModel popup, string path)
        {
            try
            {
                if (!popup.Result)
                {
                    return;
                }

                // Une nuit existante, ou date, site et équipement d'une nouvelle
                ImportSourceDataModel source = new ImportSourceDataModel(ImportSourceTypes.Custom);
                // Item holds either an existing night or an array of date, site and equipment.
                // "as" returns null when it is not an array, and the value is then cast to a
                // night. Given such an array, a new transitive night is created from it.
                object[] values = popup.Values["Item"] as object[];
                source.Night = values == null ? (SourceNightDataModel)popup.Values["Item"] : CreateNight((DateTime)values[0], (SourceSiteDataModel)values[1], (SourceEquipmentDataModel)values[2]);

                MainViewModel.Instance.LoadingStart();
                try
                {
                    foreach (ImportFileDataModel file in await ReadFiles(ImportSourceTypes.Custom, path))
                    {
                        source.Add(file);
                    }
                    source.Refresh();
                    // Rejects are shown whether or not any file was kept.
                    OpenRejects(source.Rejects);
                }
                finally
                {
                    MainViewModel.Instance.LoadingEnd();
                }

                List<ImportSourceDataModel> added = new List<ImportSourceDataModel>();
                // A source with no files is disposed, and the empty list makes AddSources show its
                // message.
                if (source.TotalFiles > 0)
                {
                    added.Add(source);
                }
                else
                {
                    source.Dispose();
                }
                AddSources(added);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void PopupGlobalClose(PopupViewModel popup)
        {
            try
            {
                // The source is read even when the popup was cancelled, so the code below can
                // still dispose it.
                ImportSourceDataModel source = (ImportSourceDataModel)popup.Values["Source"];
                if (popup.Result)
                {
                    // The equipment is taken only when the popup was confirmed.
                    source.Equipment = (SourceEquipmentDataModel)popup.Values["Equipment"];
                }

                // A source already on the page, the modify case, needs nothing more. A new source
                // is added only if it has equipment, so a new source whose equipment is still null
                // after the popup closes is discarded.
                if (!_sources.Contains(source))
                {
                    if (source.Equipment == null)
                    {
                        source.Dispose();
                    }
                    else
                    {
                        AddSources(new List<ImportSourceDataModel> { source });
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void PopupImportClose(PopupViewModel popup)
        {
            try
            {
                // Les sources importées quittent la page, celles d'un import annulé y restent
                if (!popup.Values.TryGetValue("Imported", out object value))
                {
                    // No "Imported" entry means no source was imported, and the page stays as it
                    // was.
                    return;
                }

                List<ImportSourceDataModel> imported = (List<ImportSourceDataModel>)value;
                // Current is cleared before the disposals below, so the tree never shows a
                // disposed source.
                if (imported.Contains(_current))
                {
                    Current = null;
                }
                foreach (ImportSourceDataModel source in imported)
                {
                    source.Dispose();
                }
                // The imported sources are removed even when the import later reports failure.
                // Only the notification depends on the result.
                Sources = _sources.Except(imported).ToList();

                if (!popup.Result)
                {
                    return;
                }

                MainViewModel.Instance.Notification("Import", "L'import des fichiers dans votre répertoire source s'est effectué avec succès.");
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Fichiers reconnus du répertoire, sans ceux déjà dans une source de la page et ceux écartés par les paramètres d'import.
        /// </summary>
        private async Task<List<ImportFileDataModel>> ReadFiles(ImportSourceTypes type, string path)
        {
            AppSettingsDataModel settings = MainViewModel.Instance.Settings;
            // The codes of the filters known to the source database are passed to the file reader.
            string[] filters = MainViewModel.Instance.Source.Commands.FilterList().Select(p => p.Code).ToArray();
            List<ImportFileDataModel> files = await ImportSourceDataModel.ReadFiles(type, path, filters);
            // Removes a file in four cases: its filename already exists in a source on the page;
            // it is a stacked file that is not an image and stacked files are ignored; it is an
            // image and results are ignored; or it is already in the database and that check is
            // on. The stacked and result rules apply to every source type read here. A stacked
            // image is kept by the stacked rule and can only be dropped by the result rule.
            files.RemoveAll(p => _sources.Any(s => s.ExistFile(p.Filename))
                || (settings.ImportSeestarIgnoreStacked && p.IsStacked && p.MediaType != MediaType.Image)
                || (settings.ImportSeestarIgnoreResult && p.MediaType == MediaType.Image)
                || (settings.ImportFilterAlreadyDone && IsImported(p)));
            return files;
        }

        #endregion
    }
}
