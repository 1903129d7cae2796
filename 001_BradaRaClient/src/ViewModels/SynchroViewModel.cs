/*
 * Runs a folder synchronisation screen around a SyncEngine. The user picks origin and destination
 * folders, then Estimate asks the engine for the files to transfer and wraps them in
 * SyncDataModel. Start converts them back and hands them to SyncWithThread. The engine's start,
 * progress, end and error events update progress and button states through
 * CoreMVVM.SafeUIDispatch, and the end and error paths both finish in Stop, which restores the
 * initial state. Changing either folder discards the current estimate and disables Start, so Start
 * only ever runs on a list estimated for the current paths.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Action = System.Action;

namespace BradaRa.Client.ViewModels
{
    public sealed class SynchroViewModel : Core.BaseViewModel
    {
        //****************************************************************
        // Fields
        //****************************************************************
        private bool _startEnable = false;
        private bool _cancelEnable = false;
        private bool _estimateEnable = false;
        private bool _modeAdditive = true;
        private bool _emptyTarget = false;
        private bool _emptyOrigin = false;
        private bool _originEnable = false;
        /// <summary>
        /// Progress bar range. Max is set to the engine's total when a sync starts and returns to 1
        /// in Stop.
        /// </summary>
        private int _maxValue = 1;
        private int _currentValue = 0;
        private string? _pathDestination = null;
        private string? _pathOrigin = null;
        private string? _message = "Lancer une estimation avant de démarrer la synchronisation.";
        private SyncEngine? _engine = null;
        private List<SyncDataModel>? _files = null;

        //****************************************************************
        // Commands
        //****************************************************************
        private RelayCommand? _originCommand;
        private RelayCommand? _destinationCommand;
        private RelayCommand? _backCommand;
        private RelayCommand? _cancelCommand;
        private RelayCommand? _startCommand;
        private RelayCommand? _estimateCommand;

        //****************************************************************
        // Properties
        //****************************************************************
        public ICommand BackCommand { get { return _backCommand!; } }
        public ICommand CancelCommand { get { return _cancelCommand!; } }
        public bool CancelEnable { get { return _cancelEnable; } set { if (_cancelEnable != value) { _cancelEnable = value; OnPropertyChanged(); } } }
        public ICommand DestinationCommand { get { return _destinationCommand!; } }
        /// <summary>
        /// Bound under the name EmptySource but backed by _emptyOrigin. When set, OnSyncEnd removes
        /// empty directories under the origin path.
        /// </summary>
        public bool EmptySource { get { return _emptyOrigin; } set { if (_emptyOrigin != value) { _emptyOrigin = value; OnPropertyChanged(); } } }
        public bool EmptyTarget { get { return _emptyTarget; } set { if (_emptyTarget != value) { _emptyTarget = value; OnPropertyChanged(); } } }
        public ICommand EstimateCommand { get { return _estimateCommand!; } }
        public bool EstimateEnable { get { return _estimateEnable; } set { if (_estimateEnable != value) { _estimateEnable = value; OnPropertyChanged(); } } }
        /// <summary>
        /// Change detection compares references, so only assigning a new list or null notifies the
        /// view.
        /// </summary>
        public List<SyncDataModel>? Files { get { return _files; } set { if (_files != value) { _files = value; OnPropertyChanged(); } } }
        public string? Message { get { return _message; } set { if (_message != value) { _message = value; OnPropertyChanged(); } } }
        public string? PathDestination { get { return _pathDestination; } set { if (_pathDestination != value) { _pathDestination = value; OnPropertyChanged(); } } }
        public string? PathOrigin { get { return _pathOrigin; } set { if (_pathOrigin != value) { _pathOrigin = value; OnPropertyChanged(); } } }
        public int Max { get { return _maxValue; } set { if (_maxValue != value) { _maxValue = value; OnPropertyChanged(); } } }
        public bool ModeAdditive { get { return _modeAdditive; } set { if (_modeAdditive != value) { _modeAdditive = value; OnPropertyChanged(); } } }
        public ICommand OriginCommand { get { return _originCommand!; } }
        public bool OriginEnable { get { return _originEnable; } set { if (_originEnable != value) { _originEnable = value; OnPropertyChanged(); } } }
        public ICommand StartCommand { get { return _startCommand!; } }
        public bool StartEnable { get { return _startEnable; } set { if ( _startEnable != value ) { _startEnable = value; OnPropertyChanged(); } } }
        public int Value { get { return _currentValue; } set { if (_currentValue != value) { _currentValue = value; OnPropertyChanged(); } } }

        //****************************************************************
        // Constructor
        //****************************************************************
        /// <summary>
        /// Constructor
        /// </summary>
        public SynchroViewModel()
        {
            _startEnable = false;
            _cancelEnable = false;
            // The constructor enables Estimate even though the field initializer left it false, so
            // the screen opens with estimation available.
            _estimateEnable = true;
            _modeAdditive = true;
            _emptyTarget = false;
            _emptyOrigin = false;
            _originEnable = false;
            _message = "Lancer une estimation avant de démarrer la synchronisation.";
            _currentValue = 0;
            _maxValue = 1;

            // Both paths start from the application settings, so the origin defaults to the
            // PathAstro folder.
            _pathOrigin = MainViewModel.Instance.Settings.PathAstro;
            _pathDestination = MainViewModel.Instance.Settings.PathSave;
            // The engine is subscribed here and unsubscribed in OnDispose, which also cancels any
            // sync still running.
            _engine = new SyncEngine();
            _engine.SyncStart += OnSyncStart;
            _engine.SyncProgess += OnSyncProgress;
            _engine.SyncEnd += OnSyncEnd;
            _engine.SyncError += OnSyncError;
        }

        //****************************************************************
        // Core methodes
        //****************************************************************
        protected override void OnDispose()
        {
            if ( _engine is not null)
            {
                _engine.Cancel();
                _engine.SyncStart -= OnSyncStart;
                _engine.SyncProgess -= OnSyncProgress;
                _engine.SyncEnd -= OnSyncEnd;
                _engine.SyncError -= OnSyncError;
            }
            _engine = null;
        }
        protected override void OnInitializeCommand()
        {
            _backCommand = new RelayCommand(OnBackCommandExecute);
            _destinationCommand = new RelayCommand(OnDestinationCommandExecute);
            _originCommand = new RelayCommand(OnOriginCommandExecute);
            _cancelCommand = new RelayCommand(OnCancelCommandExecute);
            _estimateCommand = new RelayCommand(OnEstimateCommandExecute);
            _startCommand = new RelayCommand(OnStartCommandExecute);
        }
        protected override void OnInitializeKeyStates()
        {
            // Maps Escape to back, F1 to estimate, F2 to start and F3 to cancel. The ! operators
            // assume the command fields have already been created.
            _keyStates = new List<KeyState>
                {
                    new KeyState(Key.Escape, _backCommand!),
                    new KeyState(Key.F1, _estimateCommand!),
                    new KeyState(Key.F2, _startCommand!),
                    new KeyState(Key.F3, _cancelCommand!)
                };
        }

        //****************************************************************
        // Private methodes
        //****************************************************************
        private void OnBackCommandExecute(object? parameter)
        {
            try
            {
                MainViewModel.Instance.Content = new HomeViewModel();
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnCancelCommandExecute(object? parameter)
        {
            try
            {
                _engine!.Cancel();
                // Clearing CancelEnable also serves as a marker: OnSyncEnd only shows its success
                // notification while it is still true.
                CancelEnable = false;
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnDestinationCommandExecute(object? parameter)
        {
            try
            {
                Microsoft.Win32.OpenFolderDialog folder = new Microsoft.Win32.OpenFolderDialog()
                {
                    Title = "Définir le répertoire de destination...",
                    FolderName = _pathDestination!
                };

                if ( folder.ShowDialog().GetValueOrDefault() )
                {
                    // Comparisons lowercase both sides, so D:\Data and d:\data count as the same
                    // folder. The destination may not be the PathAstro folder or the current
                    // origin.
                    if ( folder.FolderName.ToLower() == MainViewModel.Instance.Settings.PathAstro!.ToLower() )
                    {
                        CoreMVVM.ShowError("Le répertoire d'origine ne peut pas être le même que le répertoire de travail de l'application.");
                        return;
                    }
                    else if ( folder.FolderName.ToLower() == _pathOrigin?.ToLower() )
                    {
                        CoreMVVM.ShowError("Le répertoire d'origine ne peut pas être le même que le répertoire de destination.");
                        return;
                    }
                    // A new destination invalidates the previous estimate, so the file list is
                    // dropped and Start is disabled until a new estimate is made.
                    Files = null;
                    StartEnable = false;
                    PathDestination = folder.FolderName;
                }
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnEstimateCommandExecute(object? parameter)
        {
            try
            {
                // The engine receives the inverse of ModeAdditive as its third argument, so
                // additive mode passes false.
                List<SyncData> estimate = _engine!.Estimate(_pathOrigin!, _pathDestination!, !_modeAdditive);
                // With no files found, the user is notified, any previous list is cleared and
                // Start stays disabled. Message is left unchanged in this case.
                if ( estimate.Count == 0 )
                {
                    MainViewModel.Instance.Notification("Estimation Synchronisation", "L'estimation n'a trouvé aucun fichier à synchroniser.");
                    Files = null;
                    StartEnable = false;
                    return;
                }
                List<SyncDataModel> files = new List<SyncDataModel>();
                foreach ( SyncData data in estimate )
                {
                    files.Add(new SyncDataModel(data));
                }
                Files = files;
                StartEnable = true;
                // For example, 12 estimated entries give the message reporting 12 files and enable
                // Start.
                Message = "L'estimation a trouvé " + files.Count.ToString() + " fichiers à synchroniser.";
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnOriginCommandExecute(object? parameter)
        {
            try
            {
                Microsoft.Win32.OpenFolderDialog folder = new Microsoft.Win32.OpenFolderDialog()
                {
                    Title = "Définir le répertoire d'origine...",
                    FolderName = _pathOrigin!
                };

                if ( folder.ShowDialog().GetValueOrDefault() )
                {
                    // Choosing the destination folder as origin is refused. Choosing the PathAstro
                    // folder is allowed, but it disables OriginEnable and clears EmptySource, so
                    // empty-directory removal cannot be requested for that folder.
                    if ( folder.FolderName.ToLower() == _pathDestination?.ToLower() )
                    {
                        CoreMVVM.ShowError("Le répertoire de destination ne peut pas être le même que le répertoire d'origine.");
                        return;
                    }
                    else if ( folder.FolderName.ToLower() == MainViewModel.Instance.Settings.PathAstro!.ToLower() )
                    {
                        OriginEnable = false;
                        EmptySource = false;
                    }
                    else OriginEnable = true;
                    // As with the destination, changing the origin drops the estimate and disables
                    // Start.
                    Files = null;
                    StartEnable = false;
                    PathOrigin = folder.FolderName;
                }
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnStartCommandExecute(object? parameter)
        {
            try
            {
                List<SyncData> files = new List<SyncData>();
                // Each model is converted back with GetData before the engine gets the list. A
                // null Files list throws here and is shown as an error.
                foreach ( SyncDataModel data in Files! )
                {
                    files.Add(data.GetData());
                }
                _engine!.SyncWithThread(files);
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
        }
        private void OnSyncEnd(object? sender, EventArgs e)
        {
            try
            {
                // UI writes go through SafeUIDispatch so they run on the dispatcher whatever
                // thread raises the event. Directory cleanup itself runs on the calling thread.
                CoreMVVM.SafeUIDispatch(() => { Message = "Suppression des répertoires vide..."; });
                // Empty directories are removed only for the sides the user ticked, and only after
                // the sync has ended.
                if ( _emptyOrigin ) _engine!.DeleteEmptyDir(_pathOrigin!, true);
                if ( _emptyTarget ) _engine!.DeleteEmptyDir(_pathDestination!, true);
                // CancelEnable is true from OnSyncStart until the user cancels, so a cancelled run
                // skips the success notification.
                if ( _cancelEnable ) MainViewModel.Instance.Notification("Synchronisation", "La synchronisation s'est terminée avec succès.");
            }
            catch ( Exception ex ) { CoreMVVM.ShowError(ex); }
            // Placed outside the try block so the screen is reset even when cleanup or the
            // notification throws.
            CoreMVVM.SafeUIDispatch(() => { Stop(); });
        }
        private void OnSyncError(object? sender, ErrorEventArgs e)
        {
            CoreMVVM.SafeUIDispatch(() =>
            {
                // The error is shown and the state reset together on the dispatcher, leaving the
                // screen ready for a new estimate.
                CoreMVVM.ShowError(e.GetException());
                Stop();
            });

        }
        private void OnSyncProgress(object? sender, SyncProgressEventArgs e)
        {
            // Only the current position changes here. The range was set by OnSyncStart.
            CoreMVVM.SafeUIDispatch(() => { Value = e.Current; });
        }
        private void OnSyncStart(object? sender, SyncProgressEventArgs e)
        {
            CoreMVVM.SafeUIDispatch(() =>
            {
                // The engine's total becomes the progress maximum and the bar restarts at 0. Start
                // and Estimate are disabled while the run is in progress, and only Cancel stays
                // available.
                Max = e.Total;
                Value = 0;
                Message = "Synchronisation en cours...";
                StartEnable = false;
                EstimateEnable = false;
                CancelEnable = true;
            });
            // The start notification is sent outside the dispatched block, from the thread that
            // raised the event.
            MainViewModel.Instance.Notification("Synchronisation", "La synchronisation à démarrée.");
        }
        private void Stop()
        {
            // Returns every state to its constructor values and drops Files, so the next run
            // requires a fresh estimate.
            Value = 0;
            Max = 1;
            StartEnable = false;
            CancelEnable = false;
            EstimateEnable = true;
            Message = "Lancer une estimation avant de démarrer la synchronisation.";
            Files = null;
        }
    }
}
