/*
 * Runs an import of prepared source groups on a background thread while a popup shows its
 * progress. Once the view is loaded, the sum of every source's file count becomes FileMax, and
 * Start walks each source, then each of its categories, then each file. For every file, the
 * category routine makes sure a database record exists. It then copies the file into the tree
 * under PathAstro and, when auto-save is possible, into a matching tree under PathSave, and
 * finally adds one to Progress. Progress and message updates go to the UI thread through
 * SafeUIDispatch. The worker polls _isCancel, which the cancel command sets, before each source,
 * each category and each file. At the end the database is auto-saved, the completed sources are
 * stored under Values["Imported"], and the popup closes with true only if no cancel happened.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Imports;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.Models;
using ReferentialManager = BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace BradaRa.Client.ViewModels.Popups
{
    /// <summary>
    /// Holds the progress state of one import. The list given to the constructor is stored by
    /// reference, so this view model and its caller work on the same list instance.
    /// </summary>
    public sealed class ImportPopupViewModel : PopupViewModel
    {
        #region Fields

        /// <summary>
        /// Written on the UI thread by the cancel command and read by the worker thread between
        /// files. Within this class it only ever goes from false to true.
        /// </summary>
        private bool _isCancel;
        /// <summary>
        /// Number of files fully handled so far. After construction, only Increment raises it: one
        /// step per file, always from inside a UI-dispatched action.
        /// </summary>
        private double _progress;
        /// <summary>
        /// Upper bound for the progress display. It is the sum of TotalFiles over all sources and
        /// is set once, when the view loads.
        /// </summary>
        private double _fileMax;
        /// <summary>
        /// Name of the file in progress. It stays "..." until the first file starts.
        /// </summary>
        private string _messageFile;
        /// <summary>
        /// Summary of the source in progress, built by SetMessageSource.
        /// </summary>
        private string _messageSource;
        /// <summary>
        /// Sources to import, in their list order. Because this is the caller's own list, the
        /// clearing in OnDispose empties it for the caller as well.
        /// </summary>
        private readonly List<ImportSourceDataModel> _sources;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Only the cancel command sets this. Like the other properties here, the setter raises
        /// PropertyChanged only when the value really changes.
        /// </summary>
        public bool IsCancel
        {
            get { return _isCancel; }
            private set
            {
                if (_isCancel != value)
                {
                    _isCancel = value;
                    OnPropertyChanged("IsCancel");
                }
            }
        }

        public double FileMax
        {
            get { return _fileMax; }
            set
            {
                if (_fileMax != value)
                {
                    _fileMax = value;
                    OnPropertyChanged("FileMax");
                }
            }
        }

        public string MessageFile
        {
            get { return _messageFile; }
            set
            {
                if (_messageFile != value)
                {
                    _messageFile = value;
                    OnPropertyChanged("MessageFile");
                }
            }
        }

        public string MessageSource
        {
            get { return _messageSource; }
            set
            {
                if (_messageSource != value)
                {
                    _messageSource = value;
                    OnPropertyChanged("MessageSource");
                }
            }
        }

        public double Progress
        {
            get { return _progress; }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Sets the texts shown before the worker reports anything. No import work starts until the
        /// loaded command runs.
        /// </summary>
        public ImportPopupViewModel(List<ImportSourceDataModel> sources)
        {
            _isCancel = false;
            _progress = 0;
            _fileMax = 0;
            _messageSource = "Initialisation...";
            _messageFile = "...";
            _sources = sources;
        }

        #endregion Constructors

        #region Session

        /// <summary>
        /// Empties the shared source list when the popup is disposed. The list stored in
        /// Values["Imported"] is a separate list, so it keeps its entries.
        /// </summary>
        protected override void OnDispose()
        {
            if (_sources != null)
                _sources.Clear();
        }

        #endregion Session

        #region Commands

        /// <summary>
        /// Only raises the flag. The worker notices it at its next check, so a file already being
        /// copied still finishes. The popup is then closed from Start, not from here.
        /// </summary>
        protected override void OnCancelCommandExecute(object parameter)
        {
            try
            {
                IsCancel = true;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Computes the progress maximum, then runs the import on a new thread so the UI stays
        /// responsive. Each call to this command starts another worker over the same sources.
        /// </summary>
        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                int count = 0;
                // Example: two sources with 10 and 5 files give a FileMax of 15. An empty list
                // gives 0, and the worker then finds nothing to process.
                foreach (ImportSourceDataModel source in _sources)
                    count = count + source.TotalFiles;
                // Set on the calling thread before the worker exists, so the maximum is known
                // before the first increment arrives.
                FileMax = count;

                // A background thread does not keep the process alive if the application exits
                // during an import.
                Thread thread = new(new ThreadStart(Start))
                {
                    Priority = ThreadPriority.Normal,
                    IsBackground = true
                };
                thread.Start();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Reads _progress inside the dispatched action rather than on the worker. Each queued
        /// increment therefore adds one to the value current when the action runs, and back-to-back
        /// increments are not lost.
        /// </summary>
        private void Increment()
        {
            CoreMVVM.SafeUIDispatch(new Action(() =>
            {
                Progress = _progress + 1;
            }));
        }

        /// <summary>
        /// Worker entry point. A source that a cancel interrupts is left out of the imported list,
        /// but the records and copies already made for it stay in place.
        /// </summary>
        private void Start()
        {
            try
            {
                // Collects the sources that ran to completion. Keeping it separate from _sources
                // means OnDispose clearing that list does not empty this one.
                List<ImportSourceDataModel> imported = new List<ImportSourceDataModel>();
                foreach (ImportSourceDataModel source in _sources)
                {
                    if (_isCancel)
                        break;

                    ProcessSource(source);
                    // A cancel raised while this source was running means it stopped part-way, so
                    // it is not reported as imported.
                    if (!_isCancel)
                        imported.Add(source);
                }

                // Called even after a cancel, so whatever was recorded before the cancel is also
                // saved.
                MainViewModel.Instance.AutoSaveDb();
                // Hands the completed sources to the code that opened the popup.
                Values["Imported"] = imported;
                // Closes with true only when no cancel happened. An exception skips this line and
                // lands in the catch below instead.
                Close(!_isCancel);
            }
            catch (Exception ex)
            {
                // Any exception from a category routine, such as a failed copy, ends the whole
                // import: the remaining sources are skipped, and what was already recorded and
                // copied stays.
                CoreMVVM.ShowError(ex, false);
                Close(false);
            }
        }

        /// <summary>
        /// Shows the source summary, prepares the night, and then hands each category to its
        /// routine. Only the global bias and global dark routines receive the equipment; all the
        /// others receive the night.
        /// </summary>
        private void ProcessSource(ImportSourceDataModel source)
        {
            SetMessageSource(source);

            // Apply(true) runs before any category of this source is handled, and only when the
            // source has a night.
            if (source.Night != null)
                source.Night.Apply(true);

            // Categories are handled in the order the source lists them.
            foreach (var category in source.Categories)
            {
                if (_isCancel)
                    break;

                switch (category.Category)
                {
                    case FileCategories.Bias:
                        ProcessSourceBias(category, source.Night);
                        break;

                    case FileCategories.Dark:
                        ProcessSourceDark(category, source.Night);
                        break;

                    case FileCategories.Flat:
                        ProcessSourceFlat(category, source.Night);
                        break;

                    // Stacked files go through the light routine too. Their difference is carried
                    // by the file's Stack and IsStacked values passed to FileLightAdd.
                    case FileCategories.Light:
                    case FileCategories.Stacked:
                        ProcessSourceLight(category, source.Night);
                        break;

                    case FileCategories.Mosaic:
                        ProcessSourceMosaic(category, source.Night);
                        break;

                    // A category that matches none of these cases is skipped: its files are
                    // neither recorded, copied nor counted.
                    case FileCategories.GlobalBias:
                        ProcessSourceGlobalBias(category, source.Equipment);
                        break;

                    case FileCategories.GlobalDark:
                        ProcessSourceGlobalDark(category, source.Equipment);
                        break;

                    case FileCategories.Video:
                        ProcessSourceVideo(category, source.Night);
                        break;

                    case FileCategories.Result:
                        ProcessSourceResult(category, source.Night);
                        break;
                }
            }
        }

        /// <summary>
        /// For each file, adds a bias record for the night unless one with the same name already
        /// exists. It then copies the file to Bias\&lt;year&gt;\&lt;year-month-day&gt;\&lt;night
        /// ID&gt; under PathAstro and, when auto-save is possible, to the same layout under
        /// PathSave. Example: night ID 7 puts b1.fit in Bias\&lt;year&gt;\&lt;date&gt;\7\b1.fit.
        /// </summary>
        private void ProcessSourceBias(ImportCategoryDataModel category, SourceNightDataModel night)
        {
            // The category root is computed once per call. The dated subfolders are rebuilt for
            // every file, but they come from the same night each time.
            string pathAstro = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Bias");
            foreach (var file in category.Files)
            {
                if (_isCancel)
                    break;

                // The message is sent before any work on the file, so the popup names the file
                // while it is being copied.
                SetMessageFile(file.Name);

                // Référencement
                DataFileBias bias = MainViewModel.Instance.Source.Commands.FileBiasDetailByFile(file.Name, night.ID);
                // The lookup by file name within the night stops a re-import from adding a second
                // record. The copies below still run and overwrite.
                if (bias == null)
                {
                    MainViewModel.Instance.Source.Commands.FileBiasAdd(night.ID, file.Name);
                }

                // Copie PathAstro
                string pathDirectory = Path.Combine(pathAstro, night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString());
                if (!Directory.Exists(pathDirectory))
                    Directory.CreateDirectory(pathDirectory);

                string pathData = Path.Combine(pathDirectory, file.Name);
                // Overwrites any existing file of the same name. The original is copied, not
                // moved, so it stays where it was.
                File.Copy(file.Filename, pathData, true);

                // Copie Sauvegarde
                if (MainViewModel.Instance.Settings.AutoSavePossible())
                {
                    // The backup tree mirrors the astro layout: same category folder, year, date
                    // and night ID.
                    string pathSaveDirectory = Path.Combine(MainViewModel.Instance.Settings.PathSave, "Bias", night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString());
                    if (!Directory.Exists(pathSaveDirectory))
                        Directory.CreateDirectory(pathSaveDirectory);

                    string pathSaveData = Path.Combine(pathSaveDirectory, file.Name);
                    File.Copy(file.Filename, pathSaveData, true);
                }

                // Counted only after every copy for the file has succeeded. An exception earlier
                // leaves the file uncounted and ends the import through Start's catch.
                Increment();
            }
        }

        /// <summary>
        /// Same steps as bias, but files are grouped by exposure, and the exposure value is stored
        /// with each new dark record. The folder does not include the exposure, so darks of every
        /// exposure from one night share a single directory.
        /// </summary>
        private void ProcessSourceDark(ImportCategoryDataModel category, SourceNightDataModel night)
        {
            string pathAstro = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Dark");
            foreach (ImportPoseDataModel pose in category.Items)
            {
                foreach (var file in pose.Files)
                {
                    // Uses return rather than break, because break would only leave the inner loop
                    // and the next exposure group would carry on.
                    if (_isCancel)
                        return;

                    SetMessageFile(file.Name);

                    // Référencement
                    DataFileDark dark = MainViewModel.Instance.Source.Commands.FileDarkDetailByFile(file.Name, night.ID);
                    if (dark == null)
                    {
                        MainViewModel.Instance.Source.Commands.FileDarkAdd(night.ID, file.Name, pose.Pose);
                    }

                    // Copie PathAstro
                    string pathDirectory = Path.Combine(pathAstro, night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString());
                    if (!Directory.Exists(pathDirectory))
                        Directory.CreateDirectory(pathDirectory);

                    string pathData = Path.Combine(pathDirectory, file.Name);
                    File.Copy(file.Filename, pathData, true);

                    // Copie Sauvegarde
                    if (MainViewModel.Instance.Settings.AutoSavePossible())
                    {
                        string pathSaveDirectory = Path.Combine(MainViewModel.Instance.Settings.PathSave, "Dark", night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString());
                        if (!Directory.Exists(pathSaveDirectory))
                            Directory.CreateDirectory(pathSaveDirectory);

                        string pathSaveData = Path.Combine(pathSaveDirectory, file.Name);
                        File.Copy(file.Filename, pathSaveData, true);
                    }

                    Increment();
                }
            }
        }

        /// <summary>
        /// Flat records also store the file's filter and binning. Otherwise the steps and folder
        /// layout match bias, under Flat.
        /// </summary>
        private void ProcessSourceFlat(ImportCategoryDataModel category, SourceNightDataModel night)
        {
            string pathAstro = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Flat");
            foreach (var file in category.Files)
            {
                if (_isCancel)
                    break;

                SetMessageFile(file.Name);

                // Référencement
                DataFileFlat flat = MainViewModel.Instance.Source.Commands.FileFlatDetailByFile(file.Name, night.ID);
                if (flat == null)
                {
                    MainViewModel.Instance.Source.Commands.FileFlatAdd(night.ID, file.Name, file.Filter, file.Binning);
                }

                // Copie PathAstro
                string pathDirectory = Path.Combine(pathAstro, night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString());
                if (!Directory.Exists(pathDirectory))
                    Directory.CreateDirectory(pathDirectory);

                string pathData = Path.Combine(pathDirectory, file.Name);
                File.Copy(file.Filename, pathData, true);

                // Copie Sauvegarde
                if (MainViewModel.Instance.Settings.AutoSavePossible())
                {
                    string pathSaveDirectory = Path.Combine(MainViewModel.Instance.Settings.PathSave, "Flat", night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString());
                    if (!Directory.Exists(pathSaveDirectory))
                        Directory.CreateDirectory(pathSaveDirectory);

                    string pathSaveData = Path.Combine(pathSaveDirectory, file.Name);
                    File.Copy(file.Filename, pathSaveData, true);
                }

                Increment();
            }
        }

        /// <summary>
        /// Global biases belong to an equipment rather than a night. The record lookup is by file
        /// name alone, and files go to Global\Bias\&lt;equipment ID&gt;. Example: equipment ID 3
        /// gives Global\Bias\3\&lt;name&gt;. A name already recorded under any equipment gets no
        /// new record, but the file is still copied.
        /// </summary>
        private void ProcessSourceGlobalBias(ImportCategoryDataModel category, SourceEquipmentDataModel equipment)
        {
            string pathAstro = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Global", "Bias");
            foreach (var file in category.Files)
            {
                if (_isCancel)
                    break;

                SetMessageFile(file.Name);

                // Référencement
                DataGlobalBias bias = MainViewModel.Instance.Source.Commands.GlobalBiasDetailAllByFile(file.Name);
                if (bias == null)
                {
                    MainViewModel.Instance.Source.Commands.GlobalBiasAdd(equipment.ID, file.Name);
                }

                // Copie PathAstro
                string pathDirectory = Path.Combine(pathAstro, equipment.ID.ToString());
                if (!Directory.Exists(pathDirectory))
                    Directory.CreateDirectory(pathDirectory);

                string pathData = Path.Combine(pathDirectory, file.Name);
                File.Copy(file.Filename, pathData, true);

                // Copie Sauvegarde
                if (MainViewModel.Instance.Settings.AutoSavePossible())
                {
                    string pathSaveDirectory = Path.Combine(MainViewModel.Instance.Settings.PathSave, "Global", "Bias", equipment.ID.ToString());
                    if (!Directory.Exists(pathSaveDirectory))
                        Directory.CreateDirectory(pathSaveDirectory);

                    string pathSaveData = Path.Combine(pathSaveDirectory, file.Name);
                    File.Copy(file.Filename, pathSaveData, true);
                }

                Increment();
            }
        }

        /// <summary>
        /// Global layout combined with dark exposures: the exposure is stored in each new record,
        /// and each equipment gets one folder whatever the exposure.
        /// </summary>
        private void ProcessSourceGlobalDark(ImportCategoryDataModel category, SourceEquipmentDataModel equipment)
        {
            string pathAstro = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Global", "Dark");
            foreach (ImportPoseDataModel pose in category.Items)
            {
                foreach (var file in pose.Files)
                {
                    // Leaves both loops at once on cancel.
                    if (_isCancel)
                        return;

                    SetMessageFile(file.Name);

                    // Référencement
                    DataGlobalDark dark = MainViewModel.Instance.Source.Commands.GlobalDarkDetailAllByFile(file.Name);
                    if (dark == null)
                    {
                        MainViewModel.Instance.Source.Commands.GlobalDarkAdd(equipment.ID, file.Name, pose.Pose);
                    }

                    // Copie PathAstro
                    string pathDirectory = Path.Combine(pathAstro, equipment.ID.ToString());
                    if (!Directory.Exists(pathDirectory))
                        Directory.CreateDirectory(pathDirectory);

                    string pathData = Path.Combine(pathDirectory, file.Name);
                    File.Copy(file.Filename, pathData, true);

                    // Copie Sauvegarde
                    if (MainViewModel.Instance.Settings.AutoSavePossible())
                    {
                        string pathSaveDirectory = Path.Combine(MainViewModel.Instance.Settings.PathSave, "Global", "Dark", equipment.ID.ToString());
                        if (!Directory.Exists(pathSaveDirectory))
                            Directory.CreateDirectory(pathSaveDirectory);

                        string pathSaveData = Path.Combine(pathSaveDirectory, file.Name);
                        File.Copy(file.Filename, pathSaveData, true);
                    }

                    Increment();
                }
            }
        }

        /// <summary>
        /// Files are nested by target, then by exposure. For each file, the target is found by name
        /// within the night or created. The light record is then looked up by name, night and
        /// target ID, and is added with the file's acquisition values if it is missing.
        /// </summary>
        private void ProcessSourceLight(ImportCategoryDataModel category, SourceNightDataModel night)
        {
            foreach (ImportTargetDataModel target in category.Items)
            {
                foreach (ImportPoseDataModel pose in target.Items)
                {
                    // Fichiers
                    foreach (var file in pose.Files)
                    {
                        if (_isCancel)
                            return;

                        SetMessageFile(file.Name);

                        // Référencement Cible
                        var sourceTarget = MainViewModel.Instance.Source.Commands.TargetDetailAllByNightName(night.ID, target.Target);
                        // Resolved for every file rather than once per target. The first file of a
                        // new target creates it, and the following files find it.
                        if (sourceTarget == null)
                        {
                            sourceTarget = MainViewModel.Instance.Source.Commands.TargetAdd(night.ID, target.Target);
                        }

                        // Référencement Fichier
                        DataFileLight light = MainViewModel.Instance.Source.Commands.FileLightDetailByFile(file.Name, night.ID, sourceTarget.ID);
                        if (light == null)
                        {
                            MainViewModel.Instance.Source.Commands.FileLightAdd(sourceTarget.ID, file.Filter, file.Name, pose.Pose, file.Binning, file.Temperature, file.ISO, file.Gain, false, file.Stack, file.IsStacked);
                        }

                        // Copie PathAstro
                        string pathAstroDirectory = Path.Combine(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Source.Commands.GetSystemDirectory(sourceTarget.Name, ReferentialManager.TargetDirectories.Light), night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString());
                        if (!Directory.Exists(pathAstroDirectory))
                            Directory.CreateDirectory(pathAstroDirectory);

                        // The target's folder comes from GetSystemDirectory with the Light kind,
                        // followed by year, date and night ID. All files of one target from one
                        // night therefore land in the same place.
                        string pathAstroData = Path.Combine(pathAstroDirectory, file.Name);
                        File.Copy(file.Filename, pathAstroData, true);

                        // Copie Sauvegarde
                        if (MainViewModel.Instance.Settings.AutoSavePossible())
                        {
                            string pathSaveDirectory = Path.Combine(MainViewModel.Instance.Settings.PathSave, MainViewModel.Instance.Source.Commands.GetSystemDirectory(sourceTarget.Name, ReferentialManager.TargetDirectories.Light), night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString());
                            if (!Directory.Exists(pathSaveDirectory))
                                Directory.CreateDirectory(pathSaveDirectory);

                            string pathSaveData = Path.Combine(pathSaveDirectory, file.Name);
                            File.Copy(file.Filename, pathSaveData, true);
                        }

                        Increment();
                    }
                }
            }
        }

        /// <summary>
        /// Works like the light routine, with one more level: each mosaic panel, identified by
        /// MosaicX and MosaicY, gets its own subfolder under the night folder. Example: panel X 2,
        /// Y 3 of night 7 goes to ...\7\2-3\.
        /// </summary>
        private void ProcessSourceMosaic(ImportCategoryDataModel category, SourceNightDataModel night)
        {
            foreach (ImportTargetDataModel target in category.Items)
            {
                foreach (ImportMosaicDataModel mosaic in target.Items)
                {
                    foreach (var pose in mosaic.Poses)
                    {
                        // Fichiers
                        foreach (var file in pose.Files)
                        {
                            if (_isCancel)
                                return;

                            SetMessageFile(file.Name);

                            // Référencement Cible
                            var sourceTarget = MainViewModel.Instance.Source.Commands.TargetDetailAllByNightName(night.ID, target.Target);
                            if (sourceTarget == null)
                            {
                                sourceTarget = MainViewModel.Instance.Source.Commands.TargetAdd(night.ID, target.Target);
                            }

                            // Référencement Fichier
                            DataFileMosaic mosaicFile = MainViewModel.Instance.Source.Commands.FileMosaicDetailByFile(file.Name, night.ID, sourceTarget.ID);
                            if (mosaicFile == null)
                            {
                                MainViewModel.Instance.Source.Commands.FileMosaicAdd(sourceTarget.ID, file.Filter, file.Name, mosaic.MosaicX, mosaic.MosaicY, pose.Pose, file.Binning, file.Temperature, file.ISO, file.Gain, false);
                            }

                            // Copie PathAstro
                            string pathAstroDirectory = Path.Combine(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Source.Commands.GetSystemDirectory(sourceTarget.Name, ReferentialManager.TargetDirectories.Light), night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString(), mosaic.MosaicX.ToString() + "-" + mosaic.MosaicY.ToString());
                            if (!Directory.Exists(pathAstroDirectory))
                                Directory.CreateDirectory(pathAstroDirectory);

                            string pathAstroData = Path.Combine(pathAstroDirectory, file.Name);
                            File.Copy(file.Filename, pathAstroData, true);

                            // Copie Sauvegarde
                            if (MainViewModel.Instance.Settings.AutoSavePossible())
                            {
                                string pathSaveDirectory = Path.Combine(MainViewModel.Instance.Settings.PathSave, MainViewModel.Instance.Source.Commands.GetSystemDirectory(sourceTarget.Name, ReferentialManager.TargetDirectories.Light), night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString(), mosaic.MosaicX.ToString() + "-" + mosaic.MosaicY.ToString());
                                if (!Directory.Exists(pathSaveDirectory))
                                    Directory.CreateDirectory(pathSaveDirectory);

                                string pathSaveData = Path.Combine(pathSaveDirectory, file.Name);
                                File.Copy(file.Filename, pathSaveData, true);
                            }

                            Increment();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Result images are not looked up in the database first. Each file is copied into the
        /// target's Result folder, and a record is added with the final file name, the night ID,
        /// the target name and the night date. The folder has no date or night level, so names from
        /// different nights can meet.
        /// </summary>
        private void ProcessSourceResult(ImportCategoryDataModel category, SourceNightDataModel night)
        {
            foreach (ImportTargetDataModel target in category.Items)
            {
                foreach (var file in target.Files)
                {
                    if (_isCancel)
                        return;

                    SetMessageFile(file.Name);

                    // Copie PathAstro
                    string pathAstroDirectory = Path.Combine(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Source.Commands.GetSystemDirectory(target.Target, ReferentialManager.TargetDirectories.Result));
                    if (!Directory.Exists(pathAstroDirectory))
                        Directory.CreateDirectory(pathAstroDirectory);

                    string filenameAstro = Path.GetFileName(file.Filename);
                    // When the name is already taken, the first 8 characters of a new GUID go
                    // before the extension. For example, m31.tif becomes m31-<8 hex digits>.tif.
                    // Only the astro folder is checked; the backup copy uses the same final name
                    // and overwrites.
                    if (File.Exists(Path.Combine(pathAstroDirectory, filenameAstro)))
                        filenameAstro = Path.GetFileNameWithoutExtension(file.Filename) + "-" + Guid.NewGuid().ToString().Substring(0, 8) + Path.GetExtension(file.Filename);

                    File.Copy(file.Filename, Path.Combine(pathAstroDirectory, filenameAstro), true);

                    // Copie Sauvegarde
                    if (MainViewModel.Instance.Settings.AutoSavePossible())
                    {
                        string pathSaveDirectory = Path.Combine(MainViewModel.Instance.Settings.PathSave, MainViewModel.Instance.Source.Commands.GetSystemDirectory(target.Target, ReferentialManager.TargetDirectories.Result));
                        if (!Directory.Exists(pathSaveDirectory))
                            Directory.CreateDirectory(pathSaveDirectory);

                        File.Copy(file.Filename, Path.Combine(pathSaveDirectory, filenameAstro), true);
                    }

                    // Référencement Fichier
                    MainViewModel.Instance.Source.Commands.ResultAdd(night.ID, target.Target, filenameAstro, night.Date);

                    // Here the record is added after the copies, the reverse of the other
                    // routines, so a failed copy leaves no result record.
                    Increment();
                }
            }
        }

        /// <summary>
        /// Videos sit directly under each target, without exposure grouping, so the exposure comes
        /// from the file itself. They use the same Light folder layout as light frames, with year,
        /// date and night ID.
        /// </summary>
        private void ProcessSourceVideo(ImportCategoryDataModel category, SourceNightDataModel night)
        {
            foreach (ImportTargetDataModel target in category.Items)
            {
                foreach (var file in target.Files)
                {
                    if (_isCancel)
                        return;

                    SetMessageFile(file.Name);

                    // Référencement Cible
                    var sourceTarget = MainViewModel.Instance.Source.Commands.TargetDetailAllByNightName(night.ID, target.Target);
                    if (sourceTarget == null)
                    {
                        sourceTarget = MainViewModel.Instance.Source.Commands.TargetAdd(night.ID, target.Target);
                    }

                    // Référencement Fichier
                    DataFileVideo video = MainViewModel.Instance.Source.Commands.FileVideoDetailByFile(file.Name, night.ID, sourceTarget.ID);
                    if (video == null)
                    {
                        MainViewModel.Instance.Source.Commands.FileVideoAdd(sourceTarget.ID, file.Name, file.Pose, false);
                    }

                    // Copie PathAstro
                    string pathAstroDirectory = Path.Combine(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Source.Commands.GetSystemDirectory(sourceTarget.Name, ReferentialManager.TargetDirectories.Light), night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString());
                    if (!Directory.Exists(pathAstroDirectory))
                        Directory.CreateDirectory(pathAstroDirectory);

                    string pathAstroData = Path.Combine(pathAstroDirectory, file.Name);
                    File.Copy(file.Filename, pathAstroData, true);

                    // Copie Sauvegarde
                    if (MainViewModel.Instance.Settings.AutoSavePossible())
                    {
                        string pathSaveDirectory = Path.Combine(MainViewModel.Instance.Settings.PathSave, MainViewModel.Instance.Source.Commands.GetSystemDirectory(sourceTarget.Name, ReferentialManager.TargetDirectories.Light), night.Date.Year.ToString(), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString());
                        if (!Directory.Exists(pathSaveDirectory))
                            Directory.CreateDirectory(pathSaveDirectory);

                        string pathSaveData = Path.Combine(pathSaveDirectory, file.Name);
                        File.Copy(file.Filename, pathSaveData, true);
                    }

                    Increment();
                }
            }
        }

        /// <summary>
        /// Only the assignment is dispatched to the UI thread. A failure while dispatching is
        /// logged and the import carries on.
        /// </summary>
        private void SetMessageFile(string filename)
        {
            try
            {
                CoreMVVM.SafeUIDispatch(new Action(() =>
                {
                    MessageFile = filename;
                }));
            }
            catch (Exception ex)
            {
                CoreMVVM.Log(ex, true);
            }
        }

        /// <summary>
        /// Builds the summary on the worker thread and dispatches only the assignment. Example: a
        /// global source with 12 files shows "Bias et Dark globaux, 12 fichier(s).". Other sources
        /// show the night date as weekday, day, month name and year in the current culture.
        /// </summary>
        private void SetMessageSource(ImportSourceDataModel source)
        {
            try
            {
                string message = null;
                if (source.Type == ImportSourceTypes.Global)
                {
                    message = "Bias et Dark globaux";
                    message = message + ", " + source.TotalFiles.ToString() + " fichier(s).";
                }
                else
                {
                    // Reads source.Night without a null check. A source with no night throws here,
                    // the catch logs it, and the previous message stays on screen.
                    message = "Nuit du " + source.Night.Date.ToString("dddd dd MMMM yyyy");
                    message = message + ", " + source.TotalFiles.ToString() + " fichier(s).";
                }

                CoreMVVM.SafeUIDispatch(new Action(() =>
                {
                    MessageSource = message;
                }));
            }
            catch (Exception ex)
            {
                CoreMVVM.Log(ex, true);
            }
        }

        #endregion Methods
    }
}
