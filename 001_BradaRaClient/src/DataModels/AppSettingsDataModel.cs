/*
 * Wraps the persisted application settings record and exposes each value as a bindable property.
 * On a real change, a setter stores the value, raises a change notification and saves the whole
 * record to AppSettings.dat under the application root. Path setters store an empty string when
 * the chosen directory or executable does not exist, and the source and save path setters also
 * broadcast a signal to other view models. PrepareForDiff snapshots the media flags and data
 * paths, and ComputeDiff, called from the media and source path setters, compares against that
 * snapshot to raise the Refresh and Restart flags. Folder and file dialog commands feed chosen
 * paths back through the same setters, and the source and save folder pickers first check the
 * folder with CheckSourcePath.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BradaRa.Client.Models;
using BradaRa.Client.Models.DataStructures;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using System.Windows.Input;

namespace BradaRa.Client.DataModels
{
    public sealed class AppSettingsDataModel : BaseDataModel<AppSettings>
    {
        #region Constants

        /// <summary>
        /// Only subfolder names CheckSourcePath accepts directly under a chosen folder;
        /// List.Contains compares exactly and case-sensitively, so "light" is rejected while
        /// "Light" is accepted.
        /// </summary>
        private static readonly List<string> ALLOWED_DIRS = new List<string> { "Bias", "Dark", "Flat", "Global", "Light", "Result" };

        #endregion Constants

        #region Fields

        /// <summary>
        /// Set to true by ComputeDiff when a media flag has been turned on since the last
        /// PrepareForDiff, and cleared again by PrepareForDiff.
        /// </summary>
        private bool _restart;
        /// <summary>
        /// Set to true by ComputeDiff when the source path or the result path differs from the
        /// snapshot taken by PrepareForDiff.
        /// </summary>
        private bool _refresh;

        /// <summary>
        /// Snapshot taken by PrepareForDiff; before the first snapshot these keep their defaults of
        /// false and null, so ComputeDiff then treats any stored path, even an empty one, as
        /// changed.
        /// </summary>
        private bool _oldMediaCaldwell;
        private bool _oldMediaIC;
        private bool _oldMediaNGC;
        private bool _oldMediaSH2;

        private string _oldSource;
        private string _oldResult;

        /// <summary>
        /// Created in OnInitializeCommand and exposed read-only through the matching ICommand
        /// properties, which return null until then.
        /// </summary>
        private RelayCommand _pathAstroCommand;
        private RelayCommand _pathSaveCommand;
        private RelayCommand _saveClearCommand;

        private RelayCommand _workClearCommand;
        private RelayCommand _workPathCommand;
        private RelayCommand _workPixinsightExeCommand;
        private RelayCommand _workSirilExeCommand;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Every setter of this kind compares first, so assigning the current value neither
        /// notifies nor rewrites the file. This flag alone does not enable saving; AutoSavePossible
        /// also requires an existing save folder.
        /// </summary>
        public bool AutoSave
        {
            get { return _data.AutoSave; }
            set
            {
                if (_data.AutoSave != value)
                {
                    _data.AutoSave = value;
                    OnPropertyChanged(nameof(AutoSave));
                    Save();
                }
            }
        }

        public bool ImportASIAir
        {
            get { return _data.ImportASIAir; }
            set
            {
                if (_data.ImportASIAir != value)
                {
                    _data.ImportASIAir = value;
                    OnPropertyChanged(nameof(ImportASIAir));
                    Save();
                }
            }
        }

        public bool ImportFilterAlreadyDone
        {
            get { return _data.ImportFilterAlreadyDone; }
            set
            {
                if (_data.ImportFilterAlreadyDone != value)
                {
                    _data.ImportFilterAlreadyDone = value;
                    OnPropertyChanged(nameof(ImportFilterAlreadyDone));
                    Save();
                }
            }
        }

        public bool ImportSeestarIgnoreResult
        {
            get { return _data.ImportSeestarIgnoreResult; }
            set
            {
                if (_data.ImportSeestarIgnoreResult != value)
                {
                    _data.ImportSeestarIgnoreResult = value;
                    OnPropertyChanged(nameof(ImportSeestarIgnoreResult));
                    Save();
                }
            }
        }

        public bool ImportSeestarIgnoreStacked
        {
            get { return _data.ImportSeestarIgnoreStacked; }
            set
            {
                if (_data.ImportSeestarIgnoreStacked != value)
                {
                    _data.ImportSeestarIgnoreStacked = value;
                    OnPropertyChanged(nameof(ImportSeestarIgnoreStacked));
                    Save();
                }
            }
        }

        public bool IsPositionSet
        {
            // One coordinate alone gives false; both latitude and longitude must have values.
            get { return (_data.PositionLatitude.HasValue && _data.PositionLongitude.HasValue); }
        }

        public bool IsValid
        {
            // The PathAstro setter replaces a missing directory with an empty string, so an
            // invalid entry also makes this false.
            get { return !string.IsNullOrWhiteSpace(_data.PathAstro); }
        }

        /// <summary>
        /// Media setters also call ComputeDiff after saving, so turning a catalog on after
        /// PrepareForDiff sets Restart, while turning one off leaves Restart as it was.
        /// </summary>
        public bool MediaCaldwell
        {
            get { return _data.MediaCaldwell; }
            set
            {
                if (_data.MediaCaldwell != value)
                {
                    _data.MediaCaldwell = value;
                    OnPropertyChanged(nameof(MediaCaldwell));
                    Save();
                    ComputeDiff();
                }
            }
        }

        public bool MediaIC
        {
            get { return _data.MediaIC; }
            set
            {
                if (_data.MediaIC != value)
                {
                    _data.MediaIC = value;
                    OnPropertyChanged(nameof(MediaIC));
                    Save();
                    ComputeDiff();
                }
            }
        }

        public bool MediaNGC
        {
            get { return _data.MediaNGC; }
            set
            {
                if (_data.MediaNGC != value)
                {
                    _data.MediaNGC = value;
                    OnPropertyChanged(nameof(MediaNGC));
                    Save();
                    ComputeDiff();
                }
            }
        }

        public bool MediaSH2
        {
            get { return _data.MediaSH2; }
            set
            {
                if (_data.MediaSH2 != value)
                {
                    _data.MediaSH2 = value;
                    OnPropertyChanged(nameof(MediaSH2));
                    Save();
                    ComputeDiff();
                }
            }
        }

        public long PageCollection
        {
            get { return _data.PageCollection; }
            set
            {
                if (_data.PageCollection != value)
                {
                    _data.PageCollection = value;
                    OnPropertyChanged(nameof(PageCollection));
                    Save();
                }
            }
        }

        public long PageGallery
        {
            get { return _data.PageGallery; }
            set
            {
                if (_data.PageGallery != value)
                {
                    _data.PageGallery = value;
                    OnPropertyChanged(nameof(PageGallery));
                    Save();
                }
            }
        }

        public long PageNight
        {
            get { return _data.PageNight; }
            set
            {
                if (_data.PageNight != value)
                {
                    _data.PageNight = value;
                    OnPropertyChanged(nameof(PageNight));
                    Save();
                }
            }
        }

        public string PathAstro
        {
            get { return _data.PathAstro; }
            set
            {
                if (_data.PathAstro != value)
                {
                    // Si le répertoire est manquant, on continue la saisie
                    if (!Directory.Exists(value))
                        value = string.Empty;

                    // A path that does not exist yet has already become an empty string at this
                    // point, so a partly typed path clears the setting until a real folder is
                    // entered.
                    _data.PathAstro = value;
                    OnPropertyChanged(nameof(PathAstro));
                    // IsValid is computed from PathAstro, so its notification must be raised
                    // together with the path's.
                    OnPropertyChanged(nameof(IsValid));
                    Save();
                    // ComputeDiff compares the stored path with the snapshot and sets Refresh; the
                    // SourcePathChanged signal that follows is sent even when the path was reset
                    // to empty.
                    ComputeDiff();

                    // Informe les autres View Model du changement
                    SignalManager.SendSignal("SourcePathChanged");
                }
            }
        }

        public ICommand PathAstroCommand
        {
            get { return _pathAstroCommand; }
        }

        public string PathSave
        {
            get { return _data.PathSave; }
            set
            {
                if (_data.PathSave != value)
                {
                    // Si le répertoire est manquant, on continue la saisie
                    if (!Directory.Exists(value))
                        value = string.Empty;

                    // Unlike PathAstro, this path takes no part in ComputeDiff; SavePathChanged is
                    // still sent when a missing folder was turned into an empty string.
                    _data.PathSave = value;
                    OnPropertyChanged(nameof(PathSave));
                    Save();

                    // Informe les autres View Model du changement
                    SignalManager.SendSignal("SavePathChanged");
                }
            }
        }

        public ICommand PathSaveCommand
        {
            get { return _pathSaveCommand; }
        }

        public double? PositionLatitude
        {
            get { return _data.PositionLatitude; }
            set
            {
                if (_data.PositionLatitude != value)
                {
                    _data.PositionLatitude = value;
                    OnPropertyChanged(nameof(PositionLatitude));
                    Save();
                }
            }
        }

        public double? PositionLongitude
        {
            get { return _data.PositionLongitude; }
            set
            {
                if (_data.PositionLongitude != value)
                {
                    _data.PositionLongitude = value;
                    OnPropertyChanged(nameof(PositionLongitude));
                    Save();
                }
            }
        }

        public bool Refresh
        {
            get { return _refresh; }
            // Only PrepareForDiff and ComputeDiff write these two flags; outside code can only
            // read them.
            private set
            {
                if (_refresh != value)
                {
                    _refresh = value;
                    OnPropertyChanged(nameof(Refresh));
                }
            }
        }

        public bool Restart
        {
            get { return _restart; }
            private set
            {
                if (_restart != value)
                {
                    _restart = value;
                    OnPropertyChanged(nameof(Restart));
                }
            }
        }

        public ICommand SaveClearCommand
        {
            get { return _saveClearCommand; }
        }

        public bool ShowCollectionPersonal
        {
            get { return _data.ShowCollectionPersonal; }
            set
            {
                if (_data.ShowCollectionPersonal != value)
                {
                    _data.ShowCollectionPersonal = value;
                    OnPropertyChanged(nameof(ShowCollectionPersonal));
                    Save();
                }
            }
        }

        public bool ShowResults
        {
            get { return _data.ShowResults; }
            set
            {
                if (_data.ShowResults != value)
                {
                    _data.ShowResults = value;
                    OnPropertyChanged(nameof(ShowResults));
                    Save();
                }
            }
        }

        public string Version
        {
            get { return _data.Version; }
            set
            {
                if (_data.Version != value)
                {
                    _data.Version = value;
                    OnPropertyChanged(nameof(Version));
                    Save();
                }
            }
        }

        public int WeatherCloudPrediction
        {
            get { return _data.WeatherCloudPrediction; }
            set
            {
                if (_data.WeatherCloudPrediction != value)
                {
                    _data.WeatherCloudPrediction = value;

                    // The equality check above used the raw value and clamping comes after it.
                    // With 100 stored, setting 150 passes the check, is clamped back to 100 and
                    // still notifies, saves and refreshes; setting 0 stores 1.
                    if (_data.WeatherCloudPrediction < 1)
                        _data.WeatherCloudPrediction = 1;

                    if (_data.WeatherCloudPrediction > 100)
                        _data.WeatherCloudPrediction = 100;

                    OnPropertyChanged(nameof(WeatherCloudPrediction));
                    Save();

                    // Si on est sur la page d'accueil, il faut rafraichir afin d'appliquer les nouvelles valeurs
                    if (MainViewModel.Instance.Content is HomeViewModel)
                        (MainViewModel.Instance.Content as HomeViewModel).Refresh();
                }
            }
        }

        /// <summary>
        /// The home page is refreshed immediately only when it is the main view's current content;
        /// on other pages the value is only saved.
        /// </summary>
        public bool WeatherNightOnHome
        {
            get { return _data.WeatherNightOnHome; }
            set
            {
                if (_data.WeatherNightOnHome != value)
                {
                    _data.WeatherNightOnHome = value;
                    OnPropertyChanged(nameof(WeatherNightOnHome));
                    Save();

                    // Si on est sur la page d'accueil, il faut rafraichir afin d'appliquer les nouvelles valeurs
                    if (MainViewModel.Instance.Content is HomeViewModel)
                        (MainViewModel.Instance.Content as HomeViewModel).Refresh();
                }
            }
        }

        public bool WeatherOnHome
        {
            get { return _data.WeatherOnHome; }
            set
            {
                if (_data.WeatherOnHome != value)
                {
                    _data.WeatherOnHome = value;
                    OnPropertyChanged(nameof(WeatherOnHome));
                    Save();

                    // Si on est sur la page d'accueil, il faut rafraichir afin d'appliquer les nouvelles valeurs
                    if (MainViewModel.Instance.Content is HomeViewModel)
                        (MainViewModel.Instance.Content as HomeViewModel).Refresh();
                }
            }
        }

        public bool WorkClear
        {
            get { return _data.WorkClear; }
            set
            {
                if (_data.WorkClear != value)
                {
                    _data.WorkClear = value;
                    OnPropertyChanged(nameof(WorkClear));
                    Save();
                }
            }
        }

        public bool WorkCloseApp
        {
            get { return _data.WorkCloseApp; }
            set
            {
                if (_data.WorkCloseApp != value)
                {
                    _data.WorkCloseApp = value;
                    OnPropertyChanged(nameof(WorkCloseApp));
                    Save();
                }
            }
        }

        public string WorkPath
        {
            get { return _data.WorkPath; }
            set
            {
                if (_data.WorkPath != value)
                {
                    // Si le répertoire est manquant, on continue la saisie
                    if (!Directory.Exists(value))
                        value = string.Empty;

                    // Same missing-directory rule as PathAstro, but no signal is sent and no diff
                    // is computed.
                    _data.WorkPath = value;
                    OnPropertyChanged(nameof(WorkPath));
                    Save();
                }
            }
        }

        public string WorkPixinsightExe
        {
            get { return _data.WorkPixinsightExe; }
            set
            {
                if (_data.WorkPixinsightExe != value)
                {
                    // Si le fichier est manquant, on continue la saisie
                    if (!File.Exists(value))
                        value = string.Empty;

                    // File.Exists returns false for a directory as well as for a missing file, so
                    // both cases store an empty string.
                    _data.WorkPixinsightExe = value;
                    OnPropertyChanged(nameof(WorkPixinsightExe));
                    Save();
                }
            }
        }

        public string WorkSirilExe
        {
            get { return _data.WorkSirilExe; }
            set
            {
                if (_data.WorkSirilExe != value)
                {
                    // Si le fichier est manquant, on continue la saisie
                    if (!File.Exists(value))
                        value = string.Empty;

                    // Same rule as WorkPixinsightExe: anything other than an existing file is
                    // stored as an empty string.
                    _data.WorkSirilExe = value;
                    OnPropertyChanged(nameof(WorkSirilExe));
                    Save();
                }
            }
        }

        public ICommand WorkClearCommand
        {
            get { return _workClearCommand; }
        }

        public ICommand WorkPathCommand
        {
            get { return _workPathCommand; }
        }

        public ICommand WorkPixinsightExeCommand
        {
            get { return _workPixinsightExeCommand; }
        }

        public bool WorkShowIgnore
        {
            get { return _data.WorkShowIgnore; }
            set
            {
                if (_data.WorkShowIgnore != value)
                {
                    _data.WorkShowIgnore = value;
                    OnPropertyChanged(nameof(WorkShowIgnore));
                    Save();
                }
            }
        }

        public ICommand WorkSirilExeCommand
        {
            get { return _workSirilExeCommand; }
        }

        public bool WorkStart
        {
            get { return _data.WorkStart; }
            set
            {
                if (_data.WorkStart != value)
                {
                    _data.WorkStart = value;
                    OnPropertyChanged(nameof(WorkStart));
                    Save();
                }
            }
        }

        public WorkAppList WorkTool
        {
            get { return _data.WorkTool; }
            set
            {
                if (_data.WorkTool != value)
                {
                    _data.WorkTool = value;
                    OnPropertyChanged(nameof(WorkTool));
                    Save();
                }
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Defaults are written to data directly rather than through the properties, so no change
        /// notification is raised; each default that is applied is saved at once.
        /// </summary>
        public AppSettingsDataModel(AppSettings data) : base(data)
        {
            _restart = false;

            // Valeur par défaut: SiriL
            if (string.IsNullOrWhiteSpace(data.WorkSirilExe) && File.Exists(@"C:\Program Files\SiriL\bin\siril.exe"))
            {
                // Applied only when no executable is configured and the file exists at this
                // install path; a stored value is kept even if it points to a missing file.
                data.WorkSirilExe = @"C:\Program Files\SiriL\bin\siril.exe";
                Save();
            }

            // Valeur par défaut: Pixinsignt
            if (string.IsNullOrWhiteSpace(data.WorkPixinsightExe) && File.Exists(@"C:\Program Files\PixInsight\bin\PixInsight.exe"))
            {
                data.WorkPixinsightExe = @"C:\Program Files\PixInsight\bin\PixInsight.exe";
                Save();
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The setter checks the folder only when it is assigned, whereas this method checks
        /// existence on every call, so a save folder deleted afterwards makes it return false.
        /// </summary>
        public bool AutoSavePossible()
        {
            // Sauvegarde non demandée
            if (!_data.AutoSave)
                return false;

            // Répertoire non valide
            if (string.IsNullOrWhiteSpace(_data.PathSave))
                return false;

            // Répertoire inexistant
            if (!Directory.Exists(_data.PathSave))
                return false;

            // Sauvegarde automatique autorisée
            return true;
        }

        /// <summary>
        /// Accepts a folder whose subfolders all have names from ALLOWED_DIRS and whose top level
        /// holds no file or only Datas.db. For example, a folder with Light, Dark and Datas.db
        /// passes, while one with Raw, or with Datas.db and notes.txt, fails. showWarning lets a
        /// caller validate without the message box.
        /// </summary>
        public static bool CheckSourcePath(string path, bool showWarning = true)
        {
            // Répertoire existant
            bool result = Directory.Exists(path);

            // Vérifie les répertoires autorisés
            string[] files = Directory.GetFiles(path);
            // The first disallowed subfolder ends the loop; once result is false, no later check
            // sets it back to true.
            foreach (string dir in Directory.GetDirectories(path))
            {
                // Vérifie le nom du répertoire
                DirectoryInfo dirInfo = new DirectoryInfo(dir);
                if (!ALLOWED_DIRS.Contains(dirInfo.Name))
                {
                    result = false;
                    break;
                }
            }

            // Seuls les fichiers de l'application sont autorisés
            if (files.Length > 1)
                result = false;
            else if (files.Length == 1 && Path.GetFileName(files[0]) != @"Datas.db")
                result = false;

            // Message d'information
            if (!result & showWarning)
                CoreMVVM.ShowWarning("Ce répertoire n'est pas valide. Il doit être vide ou ne contenir que les données de l'application.");

            // Terminé
            return result;
        }

        /// <summary>
        /// Has to run before the changes that should be detected, because ComputeDiff only compares
        /// against these values; it also clears Refresh and Restart so each round of changes starts
        /// with both false.
        /// </summary>
        public void PrepareForDiff()
        {
            // Changement des médias
            _oldMediaCaldwell = _data.MediaCaldwell;
            _oldMediaIC = _data.MediaIC;
            _oldMediaNGC = _data.MediaNGC;
            _oldMediaSH2 = _data.MediaSH2;

            // Changement des répertoires
            _oldSource = _data.PathAstro;
            _oldResult = _data.PathResult;

            // Résultat des modifications
            Refresh = false;
            Restart = false;
        }

        /// <summary>
        /// Writes the full record to Datas/AppSettings.dat under MasterViewModel.RootPath; every
        /// setter that sees a change calls it, so each edit is written separately.
        /// </summary>
        public void Save()
        {
            // Mise à jour des données
            string path = Path.Combine(MasterViewModel.RootPath, "Datas", @"AppSettings.dat");
            _data.Save(path);
        }

        /// <summary>
        /// Only the command fields are built here; each one routes to a handler that catches its
        /// own exceptions.
        /// </summary>
        protected override void OnInitializeCommand()
        {
            // Actions
            _saveClearCommand = new RelayCommand(OnSaveClearCommandExecute);

            _pathAstroCommand = new RelayCommand(OnPathAstroCommandExecute);
            _pathSaveCommand = new RelayCommand(OnPathSaveCommandExecute);

            _workClearCommand = new RelayCommand(OnWorkClearCommandExecute);
            _workPathCommand = new RelayCommand(OnWorkPathCommandExecute);
            _workPixinsightExeCommand = new RelayCommand(OnWorkPixinsightExeCommandExecute);
            _workSirilExeCommand = new RelayCommand(OnWorkSirilExeCommandExecute);
        }

        /// <summary>
        /// Only sets flags and never clears them. Refresh follows any change of either path, and
        /// Restart follows only a media flag that is now true and was false in the snapshot. For
        /// example, with NGC false in the snapshot, ticking NGC sets Restart, and unticking it
        /// again leaves Restart true.
        /// </summary>
        private void ComputeDiff()
        {
            // Changement de répertoire de sources
            if ((_oldSource != _data.PathAstro) || (_oldResult != _data.PathResult))
                Refresh = true;

            // Changement des médias
            if ((_data.MediaCaldwell && (_oldMediaCaldwell != _data.MediaCaldwell)) ||
                (_data.MediaIC && (_oldMediaIC != _data.MediaIC)) ||
                (_data.MediaNGC && (_oldMediaNGC != _data.MediaNGC)) ||
                (_data.MediaSH2 && (_oldMediaSH2 != _data.MediaSH2)))
                Restart = true;
        }

        /// <summary>
        /// The dialog opens on the current source folder, and only an explicit OK continues. A
        /// folder rejected by CheckSourcePath has already shown its warning and leaves PathAstro
        /// unchanged. Any exception, for example one raised while listing the folder, goes to
        /// CoreMVVM.ShowError.
        /// </summary>
        private void OnPathAstroCommandExecute(object parameter)
        {
            try
            {
                // Saisie du répertoire de données
                var dialog = new OpenFolderDialog
                {
                    FolderName = _data.PathAstro,
                    Title = "Répertoire de stockage des données source..."
                };

                if (dialog.ShowDialog() == true)
                {
                    // Vérifie que le répertoire est vide
                    if (CheckSourcePath(dialog.FolderName))
                    {
                        // Sélectionne le nouveau répertoire
                        PathAstro = dialog.FolderName;
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Applies the same content check as the source folder, so the save folder must also be
        /// empty or hold only allowed subfolders and Datas.db.
        /// </summary>
        private void OnPathSaveCommandExecute(object parameter)
        {
            try
            {
                // Saisie du répertoire de sauvegarde
                var dialog = new OpenFolderDialog
                {
                    FolderName = _data.PathSave,
                    Title = "Définir le répertoire sauvegarde.."
                };

                if (dialog.ShowDialog() == true)
                {
                    // Vérifie le répertoire saisi
                    if (CheckSourcePath(dialog.FolderName))
                    {
                        // Sélectionne le nouveau répertoire
                        PathSave = dialog.FolderName;
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void OnSaveClearCommandExecute(object parameter)
        {
            // Null goes through the PathSave setter, where Directory.Exists returns false for
            // null, so the stored path becomes an empty string and AutoSavePossible then returns
            // false.
            try
            {
                // Supprime le répertoire de sauvegarde
                PathSave = null;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void OnWorkClearCommandExecute(object parameter)
        {
            // As with the save folder, null passes through the setter and is stored as an empty
            // string.
            try
            {
                // Supprime le répertoire de travail
                WorkPath = null;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// No content check here: any folder the setter finds on disk is accepted.
        /// </summary>
        private void OnWorkPathCommandExecute(object parameter)
        {
            try
            {
                // Saisie du répertoire de travail
                var dialog = new OpenFolderDialog
                {
                    FolderName = _data.WorkPath,
                    Title = "Définir le répertoire de travail..."
                };

                if (dialog.ShowDialog() == true)
                    WorkPath = dialog.FolderName;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// The filter lists only files named PixInsight.exe, and the dialog starts in the folder of
        /// the currently configured executable; the chosen file still goes through the setter's
        /// existence check.
        /// </summary>
        private void OnWorkPixinsightExeCommandExecute(object parameter)
        {
            try
            {
                // Saisie de l'emplacement de PIxinsight
                var dialog = new OpenFileDialog
                {
                    Title = "Fichier exécutable de Pixinsignt...",
                    Filter = "Executable Pixinsight|PixInsight.exe",
                    FileName = "PixInsight.exe",
                    InitialDirectory = Path.GetDirectoryName(_data.WorkPixinsightExe)
                };

                if (dialog.ShowDialog() == true)
                    WorkPixinsightExe = dialog.FileName;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Mirrors the PixInsight picker, with the filter restricted to siril.exe.
        /// </summary>
        private void OnWorkSirilExeCommandExecute(object parameter)
        {
            try
            {
                // Saisie de l'emplacement de SiriL
                var dialog = new OpenFileDialog
                {
                    Title = "Fichier exécutable de Siril...",
                    Filter = "Executable Siril|siril.exe",
                    FileName = "siril.exe",
                    InitialDirectory = Path.GetDirectoryName(_data.WorkSirilExe)
                };

                if (dialog.ShowDialog() == true)
                    WorkSirilExe = dialog.FileName;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion Methods
    }
}
