/*
 * Copies files from an origin folder tree into a destination tree, either additively (only files
 * that are new or differ) or strictly (also deleting files found only in the destination). The
 * validate command checks both folders, asks for confirmation, then runs StartSync on a background
 * thread. StartSync builds a SyncFile list with the BuildRecursive walkers, applies the entries in
 * order, and publishes Message, Max and Value through CoreMVVM.SafeUIDispatch. The Cancel flag is
 * shared between the UI and that worker and is polled between operations. Stop resets the progress
 * state when the worker ends, and closing reruns MainViewModel.Instance.Startup if a run used the
 * configured PathAstro as origin.
 */
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;

namespace BradaRa.Client.ViewModels.Popups
{
    /// <summary>
    /// The class of the save synchronization popup view model
    /// </summary>
    public sealed class SaveSyncPopupViewModel : PopupViewModel
    {
        #region Attributes

        /// <summary>
        /// Written by the cancel command and read by the worker thread between operations; it is
        /// reset to false before each start and again in Stop.
        /// </summary>
        private bool _cancel;
        private bool _modeAdditive;
        /// <summary>
        /// Becomes true once a sync starts with the configured PathAstro as origin and is never set
        /// back to false here; the close command then calls MainViewModel.Instance.Startup.
        /// </summary>
        private bool _toRefresh;
        /// <summary>
        /// Backs EmptySource and EmptyTarget; when set, StartSync removes empty directories under
        /// that root after copying, and the root itself if it ends up empty.
        /// </summary>
        private bool _emptyOrigin;
        private bool _emptyTarget;

        /// <summary>
        /// Starts at 1 and is restored to 1 by Stop; during a run it holds the number of queued
        /// operations, which can be 0.
        /// </summary>
        private int _maxValue;
        private int _currentValue;

        private string _message;
        private string _pathDestination;
        private string _pathOrigin;

        private RelayCommand _closeCommand;
        private RelayCommand _originCommand;
        private RelayCommand _destinationCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Allows you to cancel an operation
        /// </summary>
        public bool Cancel
        {
            get { return _cancel; }
            set
            {
                // PropertyChanged is raised only when the value actually changes; every property
                // in this class uses the same guard.
                if (_cancel != value)
                {
                    _cancel = value;
                    OnPropertyChanged(nameof(Cancel));
                }
            }
        }

        /// <summary>
        /// Allows you to close the popup
        /// </summary>
        public ICommand CloseCommand => _closeCommand;

        /// <summary>
        /// Allows you to select the destination directory
        /// </summary>
        public ICommand DestinationCommand => _destinationCommand;

        /// <summary>
        /// Delete empty report origin
        /// </summary>
        public bool EmptySource
        {
            // EmptySource is backed by _emptyOrigin, and StartSync reads the field rather than the
            // property.
            get { return _emptyOrigin; }
            set
            {
                if (_emptyOrigin != value)
                {
                    _emptyOrigin = value;
                    OnPropertyChanged(nameof(EmptySource));
                }
            }
        }

        /// <summary>
        /// Delete empty report destination
        /// </summary>
        public bool EmptyTarget
        {
            get { return _emptyTarget; }
            set
            {
                if (_emptyTarget != value)
                {
                    _emptyTarget = value;
                    OnPropertyChanged(nameof(EmptyTarget));
                }
            }
        }

        /// <summary>
        /// The destination path
        /// </summary>
        public string PathDestination
        {
            get { return _pathDestination; }
            set
            {
                if (_pathDestination != value)
                {
                    _pathDestination = value;
                    OnPropertyChanged(nameof(PathDestination));
                }
            }
        }

        /// <summary>
        /// The origin path
        /// </summary>
        public string PathOrigin
        {
            get { return _pathOrigin; }
            set
            {
                if (_pathOrigin != value)
                {
                    _pathOrigin = value;
                    OnPropertyChanged(nameof(PathOrigin));
                }
            }
        }

        /// <summary>
        /// Gets the message to display
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged(nameof(Message));
                }
            }
        }

        /// <summary>
        /// Gets the maximum value for progress
        /// </summary>
        public int Max
        {
            get { return _maxValue; }
            set
            {
                if (_maxValue != value)
                {
                    _maxValue = value;
                    OnPropertyChanged(nameof(Max));
                }
            }
        }

        /// <summary>
        /// Indicates that it is an additive synchronization
        /// </summary>
        public bool ModeAdditive
        {
            // Defaults to true; false makes StartSync use BuildListStrict, which also queues
            // deletions.
            get { return _modeAdditive; }
            set
            {
                if (_modeAdditive != value)
                {
                    _modeAdditive = value;
                    OnPropertyChanged(nameof(ModeAdditive));
                }
            }
        }

        /// <summary>
        /// Allows you to select the origin directory
        /// </summary>
        public ICommand OriginCommand => _originCommand;

        /// <summary>
        /// Gets the value
        /// </summary>
        public int Value
        {
            get { return _currentValue; }
            set
            {
                if (_currentValue != value)
                {
                    _currentValue = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        public SaveSyncPopupViewModel()
        {
            _cancel = false;
            _toRefresh = false;
            _modeAdditive = true;
            _emptyTarget = false;
            _emptyOrigin = false;
            // Same idle text that Stop restores after every run.
            _message = "Pas de traitement en cours.";
            _currentValue = 0;
            _maxValue = 1;
            // Both folders start from the application settings, and starting a sync with PathAstro
            // unchanged as origin is what later triggers the refresh on close.
            _pathOrigin = MainViewModel.Instance.Settings.PathAstro;
            _pathDestination = MainViewModel.Instance.Settings.PathSave;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the close command is executed
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        private void OnCloseCommandExecute(object parameter)
        {
            try
            {
                // Startup runs before Close, and only if some sync started from this popup used
                // PathAstro as origin.
                if (_toRefresh)
                {
                    MainViewModel.Instance.Startup();
                }
                Close(true);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Called when the cancel command is executed
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        protected override void OnCancelCommandExecute(object parameter)
        {
            try
            {
                // Only raises the flag; the worker notices it at its next check, so a File.Copy
                // already under way still completes.
                Cancel = true;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Called when you need to initialize commands
        /// </summary>
        protected override void OnInitializeCommand()
        {
            _closeCommand = new RelayCommand(OnCloseCommandExecute);
            _originCommand = new RelayCommand(OnOriginCommandExecute);
            _destinationCommand = new RelayCommand(OnDestinationCommandExecute);
        }

        /// <summary>
        /// Called when keys to enable on View must be initialized
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            // Escape is bound to CancelCommand, so it requests cancellation of a running sync.
            _keyStates.Add(new KeyState(Key.Escape, CancelCommand));
        }

        /// <summary>
        /// Called when the validate command is executed
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        protected override async void OnValidateCommandExecute(object parameter)
        {
            try
            {
                // Both folders must be non-blank and existing; otherwise a warning is shown and
                // nothing starts.
                if (string.IsNullOrWhiteSpace(_pathOrigin) || !Directory.Exists(_pathOrigin) || string.IsNullOrWhiteSpace(_pathDestination) || !Directory.Exists(_pathDestination))
                {
                    CoreMVVM.ShowWarning("Vous devez renseigner un répertoire d'origine et de source valide.");
                    return;
                }
                string text = "Vous êtes sur le point de lancer une synchronisation ";
                if (_modeAdditive)
                {
                    text += "additive.";
                }
                else
                {
                    text += "stricte.";
                }
                text += "\r\nÊtes-vous sûr de vouloir commencer la synchronisation ?";
                // Only an explicit Yes continues; any other answer returns without touching Cancel
                // or starting work.
                MessageBoxResult result = await CoreMVVM.ShowQuestion(text, false);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                // Cleared before starting so that a flag left from an earlier cancel does not stop
                // the new run at once.
                Cancel = false;
                // The walk and the copies run on their own thread; IsBackground means this thread
                // does not keep the process alive.
                new Thread(StartSync) { IsBackground = true, Priority = ThreadPriority.Normal }.Start();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Constructs a list of additive files
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="target">The target</param>
        /// <returns>The list of files</returns>
        private List<SyncFile> BuildListAdditive(string source, string target)
        {
            List<SyncFile> list = new List<SyncFile>();
            // Additive mode uses only the origin-to-destination walk, so nothing is ever queued
            // for deletion.
            BuildRecursiveAddOrModify(source, list, source, target);

            return list;
        }

        /// <summary>
        /// Builds a list of files in strict mode
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="target">The target</param>
        /// <returns>The list of files</returns>
        private List<SyncFile> BuildListStrict(string source, string target)
        {
            List<SyncFile> list = new List<SyncFile>();
            // Copies are queued before deletions, so StartSync handles every addition and change
            // first.
            BuildRecursiveAddOrModify(source, list, source, target);
            // This walk starts at target and maps each file back to source, the reverse of the
            // first walk.
            BuildRecursiveDelete(target, list, source, target);

            return list;
        }

        /// <summary>
        /// Builds a list of additions or changes recursively
        /// </summary>
        /// <param name="root">The root directory from which to start</param>
        /// <param name="list">The list to update</param>
        /// <param name="source">The source directory</param>
        /// <param name="target">The target directory</param>
        private void BuildRecursiveAddOrModify(string root, List<SyncFile> list, string source, string target)
        {
            // Files of root are handled before its subdirectories, giving a depth-first,
            // files-first order in the list.
            string[] files = Directory.GetFiles(root);
            foreach (string file in files)
            {
                FileInfo sourceInfo = new FileInfo(file);
                // The destination path is built by text substitution in GetEquivalent, not by
                // checking folder structure.
                string equivalent = GetEquivalent(file, source, target);
                if (!File.Exists(equivalent))
                {
                    // The Hidden attribute is captured now so StartSync can reapply it to the copy
                    // and to any directories it creates.
                    list.Add(new SyncFile(file, equivalent, sourceInfo.Attributes.HasFlag(FileAttributes.Hidden)));
                }
                else
                {
                    FileInfo targetInfo = new FileInfo(equivalent);
                    // A file counts as changed when size or UTC last write time differ; contents
                    // are not compared, so equal size and timestamp means no copy.
                    if (sourceInfo.Length != targetInfo.Length || sourceInfo.LastWriteTimeUtc != targetInfo.LastWriteTimeUtc)
                    {
                        list.Add(new SyncFile(file, equivalent, sourceInfo.Attributes.HasFlag(FileAttributes.Hidden)));
                    }
                }
            }

            string[] directories = Directory.GetDirectories(root);
            foreach (string directory in directories)
            {
                BuildRecursiveAddOrModify(directory, list, source, target);
            }
        }

        /// <summary>
        /// Builds a list of files to delete recursively
        /// </summary>
        /// <param name="root">The root directory from which to start</param>
        /// <param name="list">The list to update</param>
        /// <param name="source">The source directory</param>
        /// <param name="target">The target directory</param>
        private void BuildRecursiveDelete(string root, List<SyncFile> list, string source, string target)
        {
            string[] files = Directory.GetFiles(root);
            foreach (string file in files)
            {
                // Source and target are swapped here so a destination file is mapped to where it
                // would sit in the origin.
                string equivalent = GetEquivalent(file, target, source);
                if (!File.Exists(equivalent))
                {
                    // Entries for files with no origin counterpart use the single-argument
                    // SyncFile constructor, and StartSync deletes the Source of any entry marked
                    // ToDelete.
                    list.Add(new SyncFile(file));
                }
            }

            string[] directories = Directory.GetDirectories(root);
            foreach (string directory in directories)
            {
                BuildRecursiveDelete(directory, list, source, target);
            }
        }

        /// <summary>
        /// Creates directory
        /// </summary>
        private void CreateDirectoryWithFlags(string toCreate, bool isHidden)
        {
            // Rebuilds the path one segment at a time so each missing level can be flagged. For
            // D:\Save\a\b the root is D:\, items are Save, a, b, and path goes D: → D:\Save →
            // D:\Save\a → D:\Save\a\b.
            string root = Path.GetPathRoot(toCreate);
            string[] items = toCreate.Substring(root.Length).TrimStart('\\').Split('\\');
            string path = root.TrimEnd('\\');
            foreach (string name in items)
            {
                // For a relative path the root is empty, so no backslash is put before the first
                // segment.
                if (!string.IsNullOrWhiteSpace(path))
                {
                    path += "\\";
                }
                path += name;
                if (!Directory.Exists(path))
                {
                    DirectoryInfo info = Directory.CreateDirectory(path);
                    if (isHidden)
                    {
                        // Only directories created here receive the flag, and their attributes
                        // become exactly Hidden plus Directory; existing levels are left as they
                        // are.
                        info.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes empty directories
        /// </summary>
        /// <param name="root">The root directory</param>
        private void DeleteEmptyDirRecursive(string root)
        {
            string[] directories = Directory.GetDirectories(root);
            // Files are read once, before recursing, because the recursion removes only
            // directories; the directory list is read again afterwards.
            string[] files = Directory.GetFiles(root);
            foreach (string directory in directories)
            {
                DeleteEmptyDirRecursive(directory);
            }
            // Re-read after the children are handled, so a folder whose subfolders were all
            // removed now counts as empty.
            directories = Directory.GetDirectories(root);
            if (directories.Length == 0 && files.Length == 0)
            {
                // Non-recursive delete of an empty folder. This applies to root as well: if root
                // holds only an empty subfolder x, x is removed, then root.
                Directory.Delete(root, false);
            }
        }

        /// <summary>
        /// Gets the equivalent
        /// </summary>
        /// <param name="file">The reference file</param>
        /// <param name="source">The source directory</param>
        /// <param name="target">The target directory</param>
        /// <returns>The equivalent</returns>
        private string GetEquivalent(string file, string source, string target)
        {
            // Every occurrence of source in file is removed and target is put in front, using
            // case-sensitive ordinal matching. With source C:\A, target D:\B and file
            // C:\A\x\y.fit, the result is D:\B\x\y.fit.
            return target + file.Replace(source, "");
        }

        /// <summary>
        /// Increments the status
        /// </summary>
        private void Increment()
        {
            // Called from the worker thread; the increment itself runs inside the dispatched
            // action.
            CoreMVVM.SafeUIDispatch(() =>
            {
                Value++;
            });
        }

        /// <summary>
        /// Called when the destination command executes
        /// </summary>
        /// <param name="parameter">Parameter of the command</param>
        private void OnDestinationCommandExecute(object parameter)
        {
            try
            {
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                // The dialog opens on the current destination, and only an OK result replaces it
                // through the property, so the view is notified.
                dlg.SelectedPath = _pathDestination;
                dlg.ShowNewFolderButton = true;
                dlg.ShowHiddenFiles = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    PathDestination = dlg.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Called when the origin command executes
        /// </summary>
        /// <param name="parameter">Parameter of the command</param>
        private void OnOriginCommandExecute(object parameter)
        {
            try
            {
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                // Same pattern as the destination picker, applied to the origin.
                dlg.SelectedPath = _pathOrigin;
                dlg.ShowNewFolderButton = true;
                dlg.ShowHiddenFiles = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    PathOrigin = dlg.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Sets the message to display
        /// </summary>
        /// <param name="message">The message</param>
        private void SetMessage(string message)
        {
            // The worker thread sets the message through this helper instead of assigning Message
            // directly.
            CoreMVVM.SafeUIDispatch(() =>
            {
                Message = message;
            });
        }

        /// <summary>
        /// Starts the synchronization process
        /// </summary>
        private void StartSync()
        {
            try
            {
                CoreMVVM.SafeUIDispatch(() =>
                {
                    // IsLoading is set through the dispatcher like every other UI property in this
                    // worker.
                    IsLoading = true;
                });
                // Once true it stays true, so a later run from another origin does not cancel the
                // pending refresh.
                _toRefresh = _toRefresh || _pathOrigin == MainViewModel.Instance.Settings.PathAstro;
                SetMessage("Détermination des fichiers à traiter...");
                List<SyncFile> operations;
                if (_modeAdditive)
                {
                    operations = BuildListAdditive(_pathOrigin, _pathDestination);
                }
                else
                {
                    operations = BuildListStrict(_pathOrigin, _pathDestination);
                }
                // Cancel is checked only after the whole list is built; returning here still runs
                // Stop in the finally block.
                if (_cancel)
                {
                    return;
                }
                CoreMVVM.SafeUIDispatch(() =>
                {
                    // With an empty list Max becomes 0 and the loop below does nothing.
                    Max = operations.Count;
                });
                foreach (SyncFile operation in operations)
                {
                    if (_cancel)
                    {
                        // The loop uses break rather than return, so empty-directory cleanup still
                        // runs after a cancel.
                        break;
                    }
                    if (operation.ToDelete)
                    {
                        SetMessage("Suppression de " + Path.GetFileName(operation.Source));
                        // For deletion entries Source is the file in the destination tree.
                        File.Delete(operation.Source);
                    }
                    else
                    {
                        SetMessage("Copie de " + Path.GetFileName(operation.Source));
                        // A missing parent folder is created level by level, hidden if the file
                        // being copied is hidden.
                        if (!Directory.Exists(Path.GetDirectoryName(operation.Target)))
                        {
                            CreateDirectoryWithFlags(Path.GetDirectoryName(operation.Target), operation.IsHidden);
                        }
                        // An existing target is overwritten.
                        File.Copy(operation.Source, operation.Target, true);
                        if (operation.IsHidden)
                        {
                            // Hidden is ORed into the copy's attributes, keeping the others.
                            File.SetAttributes(operation.Target, File.GetAttributes(operation.Target) | FileAttributes.Hidden);
                        }
                    }
                    // Called after every applied operation, so Value reaches Max when the loop is
                    // not interrupted.
                    Increment();
                }
                SetMessage("Nettoyage des ressources...");
                if (_emptyOrigin)
                {
                    DeleteEmptyDirRecursive(_pathOrigin);
                }
                if (_emptyTarget)
                {
                    DeleteEmptyDirRecursive(_pathDestination);
                }
            }
            catch (Exception ex)
            {
                // An exception skips all remaining operations and the cleanup, and is shown to the
                // user.
                CoreMVVM.ShowError(ex);
            }
            finally
            {
                // Always resets the progress state, whether the run finished, was cancelled or
                // failed.
                Stop();
            }
        }

        /// <summary>
        /// Stops the synchronization process
        /// </summary>
        private void Stop()
        {
            // Restores the constructor's idle values and clears Cancel, all in one dispatched
            // action.
            CoreMVVM.SafeUIDispatch(() =>
            {
                Message = "Pas de traitement en cours.";
                Value = 0;
                Max = 1;
                IsLoading = false;
                Cancel = false;
            });
        }
        #endregion
    }
}
