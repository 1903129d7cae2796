/*
 * Copies a list of source and destination file pairs on a background thread while reporting
 * progress. On load it sets the maximum to the number of pairs and starts the worker. The worker
 * publishes the current file name and a progress counter through the UI dispatcher, and it checks
 * the cancel flag between files. The popup closes with true only when the loop finishes without a
 * cancel or an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class FileCopyPopupViewModel : PopupViewModel
    {
        #region Fields

        private bool _isCancel;
        private double _progress;
        private double _fileMax;
        private string _messageFile;
        /// <summary>
        /// Each tuple is (source path, destination path). The list is held by reference, not
        /// copied, and is only read here.
        /// </summary>
        private List<Tuple<string, string>> _files;
        
        #endregion

        #region Properties

        public bool IsCancel
        {
            get
            {
                return _isCancel;
            }
            private set
            {
                if (_isCancel != value)
                {
                    _isCancel = value;
                    OnPropertyChanged(nameof(IsCancel));
                }
            }
        }

        public double FileMax
        {
            get
            {
                return _fileMax;
            }
            set
            {
                if (_fileMax != value)
                {
                    _fileMax = value;
                    OnPropertyChanged(nameof(FileMax));
                }
            }
        }

        public string MessageFile
        {
            get
            {
                return _messageFile;
            }
            set
            {
                if (_messageFile != value)
                {
                    _messageFile = value;
                    OnPropertyChanged(nameof(MessageFile));
                }
            }
        }

        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }        
        #endregion

        #region Constructor

        public FileCopyPopupViewModel(List<Tuple<string, string>> files)
        {
            _files = files;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Cancel only raises the flag. The worker checks it before each file, so the copy in
        /// progress completes and the popup then closes with false.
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

        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                // With three pairs, FileMax is 3 and Progress climbs to 1, 2 and then 3 as each
                // copy completes.
                FileMax = _files.Count;
                Thread thread = new Thread(Start);
                thread.Priority = ThreadPriority.Normal;
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion

        #region Methods

        private void Increment()
        {
            CoreMVVM.SafeUIDispatch(() =>
            {
                // The increment is applied through the UI dispatcher rather than directly from the
                // worker thread.
                Progress = _progress + 1;
            });
        }

        private void Start()
        {
            try
            {
                foreach (Tuple<string, string> file in _files)
                {
                    if (IsCancel)
                        break;
                    SetMessageFile(file.Item1);
                    // Overwrite is true, so an existing destination file is replaced. An exception
                    // here shows the error and ends the whole batch with false, and the files
                    // already copied stay in place.
                    File.Copy(file.Item1, file.Item2, true);
                    Increment();
                }
                Close(!IsCancel);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
                Close(false);
            }
        }

        private void SetMessageFile(string filename)
        {
            // A failure to dispatch is only logged, so a file name that cannot be shown does not
            // stop the copy.
            try
            {
                CoreMVVM.SafeUIDispatch(() =>
                {
                    MessageFile = filename;
                });
            }
            catch(Exception ex)
            {
                CoreMVVM.Log(ex, true);
            }
        }

        #endregion
    }
}
