/*
 * Builds the tree of one night's files that can be exported to the working directory. Files are
 * grouped by category, then by target, mosaic panel, filter and exposure time, depending on the
 * category. The tree is built when the view's loaded command runs: the source's commands list the
 * files, each file is wrapped in a data model, and categories that end up empty are disposed and
 * dropped. Selection-change signals refresh every category. Export passes the tree and the copy
 * options to a popup. Back returns to the nights page with the same filter object. Disposing the
 * view disposes every category.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.DataModels.WorkExport;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;
using BradaRa.Common.SourceData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
    /// <summary>
    /// ViewModel de la page d'export des fichiers d'une nuit vers le répertoire de travail.
    /// </summary>
    public sealed class WorkExportViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Separate-copy choice bound to the UI and passed to the export popup.
        /// </summary>
        private bool _separate;
        /// <summary>
        /// Filter received from the nights page, handed back to it by the Back command.
        /// </summary>
        private FilterDataModel _filter;
        private SourceNightDataModel _night;
        /// <summary>
        /// Null until loading finishes, and null again after disposal.
        /// </summary>
        private List<WorkExportCategoryDataModel> _categories;
        private RelayCommand _backCommand;
        private RelayCommand _exportCommand;

        #endregion

        #region Properties

        public ICommand BackCommand => _backCommand;

        public List<WorkExportCategoryDataModel> Categories
        {
            get => _categories;
            private set
            {
                // The setter is private and notifies only when the reference changes. Loading sets
                // it once with the complete tree.
                if (_categories != value)
                {
                    _categories = value;
                    OnPropertyChanged(nameof(Categories));
                }
            }
        }

        public ICommand ExportCommand => _exportCommand;

        public SourceNightDataModel Night => _night;

        /// <summary>
        /// Copie par cible, pose et filtre plutôt qu'à plat.
        /// </summary>
        public bool Separate
        {
            get => _separate;
            set
            {
                if (_separate != value)
                {
                    _separate = value;
                    OnPropertyChanged(nameof(Separate));
                }
            }
        }

        public AppSettingsDataModel Settings => MainViewModel.Instance.Settings;

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores its arguments. Nothing is read from the source until the loaded command
        /// runs.
        /// </summary>
        public WorkExportViewModel(SourceNightDataModel night, FilterDataModel filter)
        {
            _night = night;
            _filter = filter;
        }

        #endregion

        #region Methods

        protected override void OnDispose()
        {
            // Each category is disposed, then the list is cleared and the field set to null. After
            // that, OnSignal sees null and does nothing.
            if (_categories != null)
            {
                foreach (WorkExportCategoryDataModel category in _categories)
                {
                    category.Dispose();
                }
                _categories.Clear();
                _categories = null;
            }
        }

        protected override void OnInitializeCommand()
        {
            // The key states reference these fields, so both commands must exist before
            // OnInitializeKeyStates runs. Otherwise the shortcuts would hold null commands.
            _backCommand = new RelayCommand(OnBackCommandExecute);
            _exportCommand = new RelayCommand(OnExportCommandExecute);
        }

        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            // Escape acts like Back, and F1 starts the export.
            _keyStates.Add(new KeyState(Key.Escape, _backCommand));
            _keyStates.Add(new KeyState(Key.F1, _exportCommand));
        }

        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                // Paired with LoadingEnd in the finally block, so the loading state ends even when
                // building the tree fails.
                MainViewModel.Instance.LoadingStart();

                var commands = MainViewModel.Instance.Source.Commands;
                // Read once, so the whole tree uses the same choice about ignored files.
                bool showIgnore = MainViewModel.Instance.Settings.WorkShowIgnore;

                WorkExportCategoryDataModel bias = new WorkExportCategoryDataModel(FileCategories.Bias, false);
                // Bias files are added directly to their category, with no sub-nodes.
                foreach (DataFileBias data in commands.FileBiasListAllByNight(_night.ID))
                {
                    bias.Files.Add(new SourceFileBiasDataModel(data));
                }

                WorkExportCategoryDataModel dark = new WorkExportCategoryDataModel(FileCategories.Dark, true);
                foreach (DataFileDark data in commands.FileDarkListAllByNight(_night.ID))
                {
                    // One pose node per exposure time. For example, three darks with Time 60 and
                    // two with Time 120 give two pose nodes holding three and two files.
                    dark.Items.GetItem(p => p.Pose == data.Time, () => new WorkExportPoseDataModel(data.Time, true)).Files.Add(new SourceFileDarkDataModel(data));
                }

                WorkExportCategoryDataModel flat = new WorkExportCategoryDataModel(FileCategories.Flat, false);
                foreach (DataFileFlat data in commands.FileFlatListAllByNight(_night.ID))
                {
                    // Flats are grouped by filter only. Flats without a filter share a single
                    // filter node with an empty name.
                    GetFilter(flat.Items, data.Filter, FileCategories.Flat).Files.Add(new SourceFileFlatDataModel(data));
                }

                // Poses brutes par cible, filtre et pose ; images empilées par cible et filtre
                WorkExportCategoryDataModel light = new WorkExportCategoryDataModel(FileCategories.Light, true);
                WorkExportCategoryDataModel stacked = new WorkExportCategoryDataModel(FileCategories.Stacked, false);
                foreach (DataFileLight data in commands.FileLightListAllByNight(_night.ID))
                {
                    // Ignored files are skipped unless WorkShowIgnore is set. When they are shown,
                    // they start unselected.
                    if (data.Ignore && !showIgnore)
                    {
                        continue;
                    }

                    SourceFileLightDataModel file = new SourceFileLightDataModel(data) { IsSelected = !data.Ignore };
                    // Stacked images go under target and then filter, with no exposure level. Raw
                    // lights go under target, filter and exposure time. For example, a raw light
                    // of target M31, filter Ha and Time 300 ends up in Light, then M31, then Ha,
                    // then 300.
                    if (data.Stacked)
                    {
                        GetFilter(GetTarget(stacked.Items, data.Target.Name, false).Items, data.Filter, FileCategories.Stacked).Files.Add(file);
                    }
                    else
                    {
                        WorkExportFilterDataModel filter = GetFilter(GetTarget(light.Items, data.Target.Name, true).Items, data.Filter, FileCategories.Light);
                        filter.Items.GetItem(p => p.Pose == data.Time, () => new WorkExportPoseDataModel(data.Time, false)).Files.Add(file);
                    }
                }

                WorkExportCategoryDataModel mosaic = new WorkExportCategoryDataModel(FileCategories.Mosaic, false);
                foreach (DataFileMosaic data in commands.FileMosaicListAllByNight(_night.ID))
                {
                    if (data.Ignore && !showIgnore)
                    {
                        continue;
                    }

                    // Each mosaic panel is identified by its PosX and PosY within the target.
                    // Under the panel, files are split by filter and then by exposure time.
                    WorkExportMosaicDataModel panel = GetTarget(mosaic.Items, data.Target.Name, false).Items.GetItem(p => p.MosaicX == data.PosX && p.MosaicY == data.PosY, () => new WorkExportMosaicDataModel(data.PosX, data.PosY));
                    WorkExportFilterDataModel filter = GetFilter(panel.Items, data.Filter, FileCategories.Mosaic);
                    filter.Items.GetItem(p => p.Pose == data.Time, () => new WorkExportPoseDataModel(data.Time, false)).Files.Add(new SourceFileMosaicDataModel(data) { IsSelected = !data.Ignore });
                }

                WorkExportCategoryDataModel video = new WorkExportCategoryDataModel(FileCategories.Video, false);
                foreach (DataFileVideo data in commands.FileVideoListAllByNight(_night.ID))
                {
                    if (data.Ignore && !showIgnore)
                    {
                        continue;
                    }

                    // Videos hang directly under their target, with no filter or exposure level.
                    GetTarget(video.Items, data.Target.Name, false).Files.Add(new SourceFileVideoDataModel(data) { IsSelected = !data.Ignore });
                }

                // Bias et darks globaux de l'équipement de la nuit
                WorkExportCategoryDataModel globalBias = new WorkExportCategoryDataModel(FileCategories.GlobalBias, false);
                WorkExportCategoryDataModel globalDark = new WorkExportCategoryDataModel(FileCategories.GlobalDark, true);
                // Global masters are loaded only when the night has equipment. The full lists are
                // fetched and then kept only for that equipment's ID.
                if (_night.Equipment != null)
                {
                    foreach (DataGlobalBias data in commands.DiagnosticGlobalBiasList().Where(p => p.EquipmentID == _night.Equipment.ID))
                    {
                        globalBias.Files.Add(new SourceGlobalBiasDataModel(data));
                    }
                    foreach (DataGlobalDark data in commands.DiagnosticGlobalDarkList().Where(p => p.EquipmentID == _night.Equipment.ID))
                    {
                        globalDark.Items.GetItem(p => p.Pose == data.Time, () => new WorkExportPoseDataModel(data.Time, true)).Files.Add(new SourceGlobalDarkDataModel(data));
                    }
                }

                List<WorkExportCategoryDataModel> categories = new List<WorkExportCategoryDataModel>();
                // This array fixes the display order of the categories. A category with no files
                // is disposed here, because nothing else keeps a reference to it.
                foreach (WorkExportCategoryDataModel category in new[] { bias, dark, flat, light, stacked, mosaic, video, globalBias, globalDark })
                {
                    if (category.TotalFiles > 0)
                    {
                        categories.Add(category);
                    }
                    else
                    {
                        category.Dispose();
                    }
                }
                // The tree is assigned in one step, so the view receives a single notification for
                // the finished tree. If an exception occurs earlier, Categories keeps its previous
                // value.
                Categories = categories;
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

        protected override void OnSignal(string id, object message)
        {
            // Only a SelectionChanged signal carrying an IWorkExportFile triggers the refresh, and
            // only after the tree has loaded.
            if (id == "SelectionChanged" && message is IWorkExportFile && _categories != null)
            {
                foreach (WorkExportCategoryDataModel category in _categories)
                {
                    category.Refresh();
                }
            }
        }

        /// <summary>
        /// Noeud de filtre d'une liste, créé au premier fichier (un fichier sans filtre va dans un filtre sans nom).
        /// </summary>
        private static WorkExportFilterDataModel GetFilter(ObservableCollection<IWorkExport> items, DataFilter filter, FileCategories category)
        {
            // Nodes are matched by filter Code. When filter is null, the code is compared with
            // null, and a new node gets a DataFilter with an empty name.
            return items.GetItem(p => p.Filter.Code == filter?.Code, () => new WorkExportFilterDataModel(filter ?? new DataFilter() { Name = string.Empty }, category));
        }

        /// <summary>
        /// Targets are matched by exact name. isContentPose is used only when a new node is
        /// created; an existing node keeps the value it was created with.
        /// </summary>
        private static WorkExportTargetDataModel GetTarget(ObservableCollection<IWorkExport> items, string target, bool isContentPose)
        {
            return items.GetItem(p => p.Target == target, () => new WorkExportTargetDataModel(target, isContentPose));
        }

        private void OnBackCommandExecute(object parameter)
        {
            try
            {
                if (_filter != null)
                {
                    // The flag is set on the same filter instance that the new nights page
                    // receives.
                    _filter.NotDisposable = true;
                }
                MainViewModel.Instance.Content = new NightsViewModel(_filter);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// async void, so every exception must be caught inside this method.
        /// </summary>
        private async void OnExportCommandExecute(object parameter)
        {
            try
            {
                AppSettingsDataModel settings = MainViewModel.Instance.Settings;
                // When the clear-before-copy option is on, the user must confirm with Yes. Any
                // other answer aborts before the popup opens.
                if (settings.WorkClear && await CoreMVVM.ShowQuestionAsync("Vous avez coché l'option pour vider le répertoire de travail avant copie.\r\nEtes vous sûr de vouloir copier les données avec cette option ?", false) != MessageBoxResult.Yes)
                {
                    return;
                }

                // After the categories, the popup receives four flags in this order: clear,
                // separate, close the application, start the tool.
                MainViewModel.Instance.PopupOpen<WorkExportPopupViewModel>(null, _categories, settings.WorkClear, _separate, settings.WorkCloseApp, settings.WorkStart);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion
    }
}
