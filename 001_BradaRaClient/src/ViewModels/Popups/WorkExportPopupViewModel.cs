/*
 * Runs an export of selected files into the work folder named in the settings, shown as a popup
 * with progress. On load it adds up each category's TotalSelected into FileMax and starts a
 * background thread on Start. Start may first delete the work folder, then creates the biases,
 * darks, flats, lights and process subfolders. It then hands each category to a Process method
 * that copies the selected files, sending each file name and one progress step through
 * SafeUIDispatch. Cancel only sets IsCancel, which the copy loops check before each file.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.DataModels.WorkExport;
using BradaRa.Client.Models;
using BradaRa.Client.Models.DataStructures;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class WorkExportPopupViewModel : PopupViewModel
    {
        private bool _isCancel;
        /// <summary>
        /// When true, the application quits after an export that finished without cancel or error.
        /// </summary>
        private bool _closeApp;
        /// <summary>
        /// When true, Start deletes the whole work folder recursively before copying anything.
        /// </summary>
        private bool _clear;
        /// <summary>
        /// When true, files go into subfolders built from target, pose or filter, not straight into
        /// the category folder.
        /// </summary>
        private bool _separate;
        /// <summary>
        /// After a successful export, chooses between opening the configured tool at once and
        /// offering it as a notification action.
        /// </summary>
        private bool _startExe;
        /// <summary>
        /// Count of copied files, raised by one per copy; FileMax is the expected total.
        /// </summary>
        private double _progress;
        private double _fileMax;
        private string _messageFile;
        private List<WorkExportCategoryDataModel> _datas;

        #region Properties

        public bool IsCancel
        {
            get { return _isCancel;}
            // The setter is private, so only the cancel command sets the flag. Nothing in this
            // class resets it, so once cancelled the popup stays cancelled.
            private set
            {
                if (_isCancel != value)
                {
                    _isCancel = value;
                    OnPropertyChanged();
                }
            }
        }

        public double FileMax
        {
            get { return _fileMax;}
            set
            {
                if (_fileMax != value)
                {
                    _fileMax = value;
                    OnPropertyChanged();
                }
            }
        }

        public string MessageFile
        {
            get { return _messageFile;}
            set
            {
                if (_messageFile != value)
                {
                    _messageFile = value;
                    OnPropertyChanged();
                }
            }
        }

        public double Progress
        {
            get { return _progress;}
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        public WorkExportPopupViewModel(List<WorkExportCategoryDataModel> datas, bool clear, bool separate, bool closeApp, bool startExe)
        {
            _datas = datas;
            _clear = clear;
            _separate = separate;
            _isCancel = false;
            _progress = 0;
            _fileMax = 0;
            // Shown until the first file name is reported.
            _messageFile = "Initialisation...";
            _closeApp = closeApp;
            _startExe = startExe;
        }

        #region Commands
        /// <summary>
        /// Only raises the flag; the copy loop stops at its next check, so a copy that is already
        /// running finishes first.
        /// </summary>
        protected override void OnCancelCommandExecute(object parameter)
        {
            try
            {
                IsCancel = true;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                // Example: categories with 3, 0 and 5 selected files give a FileMax of 8, which
                // matches the Increment calls if every copy succeeds.
                int max = 0;
                foreach (IWorkExport cat in _datas)
                    max += cat.TotalSelected;
                FileMax = max;

                Thread process = new Thread(new ThreadStart(Start));
                process.Priority = ThreadPriority.Normal;
                // As a background thread, it does not keep the process alive if the application
                // exits during the export.
                process.IsBackground = true;
                process.Start();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }
        #endregion

        #region Methods
        private void Increment()
        {
            CoreMVVM.SafeUIDispatch(() =>
            {
                // _progress is read inside the dispatched action, so each step adds one to the
                // value current when that action runs.
                Progress = _progress + 1;
            });
        }

        private void ProcessBias(WorkExportCategoryDataModel cat)
        {
            try
            {
                // ProcessBias never creates this folder and relies on Start having made it first.
                // Bias files land directly in it whatever _separate says.
                string path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "biases");            

                foreach (IWorkExportFile file in cat.Files)
                {
                    if (IsCancel)
                        return;

                    if (file.IsSelected)
                    {
                        SetMessageFile(file.File);
                        // The destination keeps only the file-name part of File, while the copy
                        // reads from FileName.
                        string destination = Path.Combine(path, Path.GetFileName(file.File));
                        // Overwrite is true, so a file of the same name already in the folder is
                        // replaced; every Process method copies the same way.
                        File.Copy(file.FileName, destination, true);

                        Increment();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure shows the error and skips the rest of this category, but Start goes on
                // to the next category.
                CoreMVVM.ShowError(ex);
            }
        }

        private void ProcessDark(WorkExportCategoryDataModel cat)
        {
            try
            {
                string path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "darks");

                // The foreach casts each item to a pose model, so an item of any other type
                // throws, and the catch below handles it.
                foreach (WorkExportPoseDataModel pose in cat.Items)
                {
                    foreach (IWorkExportFile file in pose.Files)
                    {
                        if (IsCancel)
                            return;

                        if (file.IsSelected)
                        {
                            SetMessageFile(file.File);

                            string directory = path;
                            // With _separate set, darks are grouped by Pose.ToString(); a pose
                            // that prints as 300 ends up in darks/300.
                            if (_separate)
                                directory = Path.Combine(path, pose.Pose.ToString());
                            // The check runs for each file because the subfolder depends on the
                            // pose; with _separate off, it only rechecks the darks folder.
                            if (!Directory.Exists(directory))
                                Directory.CreateDirectory(directory);

                            File.Copy(file.FileName, Path.Combine(directory, file.File), true);
                            Increment();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void ProcessFlat(WorkExportCategoryDataModel cat)
        {
            try
            {
                string path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "flats");

                foreach (WorkExportFilterDataModel filter in cat.Items)
                {
                    foreach (IWorkExportFile file in filter.Files)
                    {
                        if (IsCancel)
                            return;

                        if (file.IsSelected)
                        {
                            SetMessageFile(file.File);

                            string directory = path;
                            // With _separate set, flats are grouped by the filter's Name, giving
                            // flats/<filter name>.
                            if (_separate)
                                directory = Path.Combine(path, filter.Filter.Name);
                            if (!Directory.Exists(directory))
                                Directory.CreateDirectory(directory);

                            File.Copy(file.FileName, Path.Combine(directory, file.File), true);
                            Increment();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void ProcessLight(WorkExportCategoryDataModel cat)
        {
            try
            {
                string path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "lights");

                foreach (WorkExportTargetDataModel target in cat.Items)
                {
                    foreach (WorkExportFilterDataModel filter in target.Items)
                    {
                        foreach (WorkExportPoseDataModel pose in filter.Items)
                        {
                            foreach (IWorkExportFile file in pose.Files)
                            {
                                if (IsCancel)
                                    return;

                                if (file.IsSelected)
                                {
                                    SetMessageFile(file.File);

                                    string directory = path;
                                    // The folder order is target, pose, filter, which differs from
                                    // the loop order of target, filter, pose, giving
                                    // lights/<target>/<pose>/<filter>.
                                    if (_separate)
                                        directory = Path.Combine(path, target.Target, pose.Pose.ToString(), filter.Filter.Name);
                                    if (!Directory.Exists(directory))
                                        Directory.CreateDirectory(directory);

                                    File.Copy(file.FileName, Path.Combine(directory, file.File), true);
                                    Increment();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void ProcessMosaic(WorkExportCategoryDataModel cat)
        {
            try
            {
                // Mosaic, stacked and video files all go under lights and are told apart only by
                // their subfolders.
                string path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "lights");

                foreach (WorkExportTargetDataModel target in cat.Items)
                {
                    foreach (WorkExportMosaicDataModel mosaic in target.Items)
                    {
                        foreach (WorkExportFilterDataModel filter in mosaic.Items)
                        {
                            foreach (WorkExportPoseDataModel pose in filter.Items)
                            {
                                // Files are cast to the mosaic source type to reach PosX and PosY.
                                foreach (SourceFileMosaicDataModel file in pose.Files)
                                {
                                    if (IsCancel)
                                        return;

                                    if (file.IsSelected)
                                    {
                                        SetMessageFile(file.File);

                                        string directory = path;
                                        if (_separate)
                                            directory = Path.Combine(path, target.Target, pose.Pose.ToString(), filter.Filter.Name);
                                        // This step runs even when _separate is false, so each
                                        // tile always gets its own folder; PosX 2 and PosY 1 give
                                        // a folder named 2-1.
                                        directory = Path.Combine(directory, file.PosX.ToString() + "-" + file.PosY.ToString());

                                        if (!Directory.Exists(directory))
                                            Directory.CreateDirectory(directory);

                                        File.Copy(file.FileName, Path.Combine(directory, file.File), true);
                                        Increment();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void ProcessStacked(WorkExportCategoryDataModel cat)
        {
            try
            {
                string path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "lights");

                foreach (WorkExportTargetDataModel target in cat.Items)
                {
                    foreach (WorkExportFilterDataModel filter in target.Items)
                    {
                        foreach (IWorkExportFile file in filter.Files)
                        {
                            if (IsCancel)
                                return;

                            if (file.IsSelected)
                            {
                                SetMessageFile(file.File);

                                string directory = path;
                                if (_separate)
                                    directory = Path.Combine(path, target.Target, "Stacked", filter.Filter.Name);
                                if (!Directory.Exists(directory))
                                    Directory.CreateDirectory(directory);

                                File.Copy(file.FileName, Path.Combine(directory, file.File), true);
                                Increment();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void ProcessVideo(WorkExportCategoryDataModel cat)
        {
            try
            {
                string path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "lights");

                foreach (WorkExportTargetDataModel target in cat.Items)
                {
                    foreach (IWorkExportFile file in target.Files)
                    {
                        if (IsCancel)
                            return;

                        if (file.IsSelected)
                        {
                            SetMessageFile(file.File);

                            string directory = path;
                            if (_separate)
                                directory = Path.Combine(path, target.Target, "Video");
                            if (!Directory.Exists(directory))
                                Directory.CreateDirectory(directory);

                            File.Copy(file.FileName, Path.Combine(directory, file.File), true);
                            Increment();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void Start()
        {
            try
            {
                // The recursive delete removes everything in the work folder, including files this
                // export did not create.
                if (_clear && Directory.Exists(MainViewModel.Instance.Settings.WorkPath))
                    Directory.Delete(MainViewModel.Instance.Settings.WorkPath, true);

                // Recreates the work folder after a wipe or when it does not exist yet.
                if (!Directory.Exists(MainViewModel.Instance.Settings.WorkPath))
                    Directory.CreateDirectory(MainViewModel.Instance.Settings.WorkPath);

                // All five subfolders are created before copying; nothing in this class copies
                // into the process folder.
                string path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "biases");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "darks");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "flats");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "lights");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path = Path.Combine(MainViewModel.Instance.Settings.WorkPath, "process");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // Categories are handled in list order. A category value the switch does not list
                // is skipped without error, though its files were still counted in FileMax.
                foreach (WorkExportCategoryDataModel cat in _datas)
                {
                    switch (cat.Category)
                    {
                        case FileCategories.Bias:
                        case FileCategories.GlobalBias:
                            ProcessBias(cat);
                            break;

                        case FileCategories.Dark:
                        case FileCategories.GlobalDark:
                            ProcessDark(cat);
                            break;

                        case FileCategories.Flat:
                            ProcessFlat(cat);
                            break;

                        case FileCategories.Light:
                            ProcessLight(cat);
                            break;

                        case FileCategories.Stacked:
                            ProcessStacked(cat);
                            break;

                        case FileCategories.Mosaic:
                            ProcessMosaic(cat);
                            break;

                        case FileCategories.Video:
                            ProcessVideo(cat);
                            break;
                    }
                }

                // On cancel the popup closes with false and skips the notification, the tool
                // launch and the quit.
                if (IsCancel)
                {
                    Close(false);
                    return;
                }

                // A tool branch is taken only when the configured tool matches and its executable
                // file exists; otherwise the generic notification is shown.
                if (MainViewModel.Instance.Settings.WorkTool == WorkAppList.Siril && File.Exists(MainViewModel.Instance.Settings.WorkSirilExe))
                {
                    // With _startExe set, the tool's open command runs now; otherwise the command
                    // is passed to the notification as an action.
                    if (_startExe)
                    {
                        MainViewModel.Instance.Notification("Export vers Siril", "Export vers le répertoire de travail Siril effectué avec succes ! Siril va s'ouvrir automatiquement.");
                        MainViewModel.Instance.SirilOpenCommand.Execute(null);
                    }
                    else
                        MainViewModel.Instance.Notification("Export vers Sirl", "Export vers le répertoire de travail Siril effectué avec succes !", "Ouvrir Siril", MainViewModel.Instance.SirilOpenCommand, null);
                }
                else if (MainViewModel.Instance.Settings.WorkTool == WorkAppList.Pixinsight && File.Exists(MainViewModel.Instance.Settings.WorkPixinsightExe))
                {
                    if (_startExe)
                    {
                        MainViewModel.Instance.Notification("Export vers Pixinsight", "Export vers le répertoire de travail Pixinsight effectué avec succes ! Pixinsight va s'ouvrir automatiquement.");
                        MainViewModel.Instance.PixinsightOpenCommand.Execute(null);
                    }
                    else
                        MainViewModel.Instance.Notification("Export vers Pixinsight", "Export vers le répertoire de travail Pixinsight effectué avec succes !", "Ouvrir Pixinsight", MainViewModel.Instance.PixinsightOpenCommand, null);
                }
                else
                    MainViewModel.Instance.Notification("Export vers outil", "Export vers le répertoire de travail effectué avec succes !");

                // The popup is closed with true before the optional quit.
                Close(true);

                if (_closeApp)
                    CoreMVVM.Quit();
            }
            catch (Exception ex)
            {
                // Errors that reach this handler are shown, and then the popup closes with false.
                CoreMVVM.ShowError(ex);
                Close(false);
            }
        }

        /// <summary>
        /// Reports the current file name through SafeUIDispatch. A failure there is logged, not
        /// shown, and never reaches the copy loop.
        /// </summary>
        private void SetMessageFile(string filename)
        {
            try
            {
                CoreMVVM.SafeUIDispatch(() =>
                {
                    MessageFile = filename;
                });
            }
            catch (Exception ex)
            {
                CoreMVVM.Log(ex, true);
            }
        }
        #endregion
    }
}
