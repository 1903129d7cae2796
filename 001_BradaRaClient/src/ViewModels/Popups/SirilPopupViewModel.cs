/*
 * Copies the frames of one NightShotDataModel into a folder tree under Settings.PathSiril, with
 * biases, darks, flats, lights and process subfolders, as chosen by a five-flag exports array. The
 * constructor fixes the filter list and the expected file count Max before anything runs. Loading
 * the view starts StartExport on a background thread. StartExport copies files, publishes the
 * current name and progress through CoreMVVM.SafeUIDispatch, and polls the shared Cancel flag
 * after each copy. The popup closes itself however the export ends, and only a run that completes
 * without cancellation or error can launch the executable in Settings.SirilExe.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
    /// <summary>
    /// The class of the siril export process popup view model
    /// </summary>
    public sealed class SirilPopupViewModel : PopupViewModel
    {
        #region Attributes

        private int _maxValue;
        private int _currentValue;
        /// <summary>
        /// Number of selected mosaics. It is set only while counting with exports[1] on, at least
        /// one filter and at least one selected mosaic; otherwise it stays 0 and StartExport skips
        /// mosaics.
        /// </summary>
        private int _mosaicToCopy;

        private bool _clearSiril;
        private bool _startSiril;
        private bool _cancel;
        /// <summary>
        /// Indexed as used below: 0 night lights, 1 selected mosaics, 2 biases, 3 darks, 4 flats.
        /// </summary>
        private bool[] _exports;

        private string _fileCurrent;

        /// <summary>
        /// Filter codes to export, in order; a null entry stands for lights without a filter and,
        /// when present, comes first.
        /// </summary>
        private List<string> _filters;

        private NightShotDataModel _data;

        #endregion

        #region Properties

        /// <summary>
        /// Allows you to cancel an export
        /// </summary>
        public bool Cancel
        {
            get { return _cancel; }
            set
            {
                if (_cancel != value)
                {
                    _cancel = value;
                    OnPropertyChanged(nameof(Cancel));
                }
            }
        }

        /// <summary>
        /// Gets the current file
        /// </summary>
        public string FileCurrent
        {
            get { return _fileCurrent; }
            set
            {
                if (_fileCurrent != value)
                {
                    _fileCurrent = value;
                    OnPropertyChanged(nameof(FileCurrent));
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
        /// <param name="data">Current data</param>
        /// <param name="exports">The elements to export</param>
        /// <param name="lightNoFilter">You wish to export the lights without filter</param>
        /// <param name="clearSiril">You wish to empty Siril before exporting</param>
        /// <param name="startSiril">You wish to start Siril after exporting</param>
        public SirilPopupViewModel(NightShotDataModel data, bool[] exports, bool lightNoFilter, bool clearSiril, bool startSiril)
        {
            _data = data;
            _exports = exports;
            _clearSiril = clearSiril;
            _startSiril = startSiril;

            _currentValue = 0;
            _maxValue = 0;

            _cancel = false;

            _filters = new List<string>();
            if (lightNoFilter)
            {
                // Null is passed on to CountFilesByFilter and GetFilesByFilter as the no-filter
                // case.
                _filters.Add(null);
            }
            foreach (AstroFilterDataModel filtre in data.Filters)
            {
                if (filtre.IsSelected)
                {
                    _filters.Add(filtre.Code);
                }
            }
            // Max sums file counts per filter. For example, with exports[0] and two filters of 10
            // and 5 files, then exports[3] with FileDarks 20, Max is 35.
            foreach (string filter in _filters)
            {
                if (exports[0])
                {
                    _maxValue += data.CountFilesByFilter(filter);
                }
                if (exports[1])
                {
                    foreach (AstroDirectoryDataModel mosaic in data.Mosaics)
                    {
                        if (mosaic.IsSelected)
                        {
                            // Recomputed for every selected mosaic, always giving the same count.
                            _mosaicToCopy = data.Mosaics.Count(p => p.IsSelected);
                            _maxValue += mosaic.CountFilesByFilter(filter);
                        }
                    }
                }
            }
            if (exports[2])
            {
                // Calibration counts are added once, outside the filter loop, because StartExport
                // also copies them once.
                _maxValue += data.FileBiases;
            }
            if (exports[3])
            {
                _maxValue += data.FileDarks;
            }
            if (exports[4])
            {
                _maxValue += data.FileFlats;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the cancel command is executed
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        protected override void OnCancelCommandExecute(object parameter)
        {
            // Only raises the flag; the worker stops after its current file copy.
            Cancel = true;
        }

        /// <summary>
        /// Called when keys to enable on View must be initialized
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            // Escape is bound to CancelCommand, so it requests cancellation of the export.
            _keyStates.Add(new KeyState(Key.Escape, CancelCommand));
        }

        /// <summary>
        /// Called when the loaded command is executed
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                // The export starts as soon as the view loads, with no confirmation step.
                new Thread(StartExport) { IsBackground = true, Priority = ThreadPriority.Normal }.Start();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Increments the status
        /// </summary>
        private void Increment()
        {
            CoreMVVM.SafeUIDispatch(() =>
            {
                Value++;
            });
        }

        /// <summary>
        /// Define the path of the current file
        /// </summary>
        /// <param name="name">Name</param>
        private void SetCurrentFile(string name)
        {
            CoreMVVM.SafeUIDispatch(() =>
            {
                FileCurrent = name;
            });
        }

        /// <summary>
        /// Starts the export process
        /// </summary>
        private void StartExport()
        {
            try
            {
                string pathBiases = Path.Combine(MainViewModel.Instance.Settings.PathSiril, "biases");
                string pathDarks = Path.Combine(MainViewModel.Instance.Settings.PathSiril, "darks");
                string pathFlats = Path.Combine(MainViewModel.Instance.Settings.PathSiril, "flats");
                string pathLights = Path.Combine(MainViewModel.Instance.Settings.PathSiril, "lights");
                string pathProcess = Path.Combine(MainViewModel.Instance.Settings.PathSiril, "process");
                // With the clear option the whole PathSiril tree is deleted and recreated empty;
                // nothing happens if it does not exist yet.
                if (_clearSiril && Directory.Exists(MainViewModel.Instance.Settings.PathSiril))
                {
                    Directory.Delete(MainViewModel.Instance.Settings.PathSiril, true);
                    Directory.CreateDirectory(MainViewModel.Instance.Settings.PathSiril);
                }
                // All five subfolders are created whether or not their category is exported.
                if (!Directory.Exists(pathBiases))
                {
                    Directory.CreateDirectory(pathBiases);
                }
                if (!Directory.Exists(pathDarks))
                {
                    Directory.CreateDirectory(pathDarks);
                }
                if (!Directory.Exists(pathFlats))
                {
                    Directory.CreateDirectory(pathFlats);
                }
                if (!Directory.Exists(pathLights))
                {
                    Directory.CreateDirectory(pathLights);
                }
                if (!Directory.Exists(pathProcess))
                {
                    Directory.CreateDirectory(pathProcess);
                }
                // Returning here still reaches the finally block, which closes the popup.
                if (_cancel)
                {
                    return;
                }
                foreach (string filter in _filters)
                {
                    if (_exports[0])
                    {
                        // Lights are copied filter by filter, in the order of _filters.
                        IEnumerable<AstroFileDataModel> files = _data.GetFilesByFilter(filter);
                        foreach (AstroFileDataModel file in files)
                        {
                            if (_data.Datas != null)
                            {
                                // Names are matched lowercased and without extension; skipped
                                // files do not advance Value, so it can end below Max.
                                if (_data.Datas.FilesToIgnore.Contains(file.NameWithoutExtension.ToLower()))
                                {
                                    continue;
                                }
                            }
                            string destination;
                            // A file with a filter goes to lights\<code>\, a file without one goes
                            // directly into lights.
                            if (file.Filter != null)
                            {
                                if (!Directory.Exists(Path.Combine(pathLights, file.Filter.Code)))
                                {
                                    Directory.CreateDirectory(Path.Combine(pathLights, file.Filter.Code));
                                }
                                destination = Path.Combine(pathLights, file.Filter.Code, Path.GetFileName(file.Filename));
                            }
                            else
                            {
                                destination = Path.Combine(pathLights, Path.GetFileName(file.Filename));
                            }
                            SetCurrentFile(Path.GetFileName(file.Filename));
                            // An existing file with the same name at the destination is
                            // overwritten.
                            File.Copy(file.Filename, destination, true);
                            Increment();
                            // A cancel after any copy returns at once; the finally block closes
                            // the popup and the executable is not started.
                            if (_cancel)
                            {
                                return;
                            }
                        }
                    }
                    // True when any category other than mosaics is exported, which decides whether
                    // mosaics need their own subfolders.
                    bool hasStandard = _exports[0] || _exports[2] || _exports[3] || _exports[4];
                    if (_exports[1] && _mosaicToCopy > 0)
                    {
                        foreach (AstroDirectoryDataModel mosaic in _data.Mosaics)
                        {
                            if (mosaic.IsSelected)
                            {
                                // A single selected mosaic exported alone goes straight into
                                // lights; otherwise each mosaic gets lights\<mosaic name>.
                                string targetMosaic = hasStandard || _mosaicToCopy > 1 ? Path.Combine(pathLights, mosaic.Name) : pathLights;
                                if (!Directory.Exists(targetMosaic))
                                {
                                    Directory.CreateDirectory(targetMosaic);
                                }
                                IEnumerable<AstroFileDataModel> files = mosaic.GetFilesByFilter(filter);
                                foreach (AstroFileDataModel file in files)
                                {
                                    if (_data.Datas != null)
                                    {
                                        if (_data.Datas.FilesToIgnore.Contains(file.NameWithoutExtension.ToLower()))
                                        {
                                            continue;
                                        }
                                    }
                                    string destination;
                                    if (file.Filter != null)
                                    {
                                        if (!Directory.Exists(Path.Combine(targetMosaic, file.Filter.Code)))
                                        {
                                            Directory.CreateDirectory(Path.Combine(targetMosaic, file.Filter.Code));
                                        }
                                        destination = Path.Combine(targetMosaic, file.Filter.Code, Path.GetFileName(file.Filename));
                                    }
                                    else
                                    {
                                        destination = Path.Combine(targetMosaic, Path.GetFileName(file.Filename));
                                    }
                                    SetCurrentFile(Path.GetFileName(file.Filename));
                                    File.Copy(file.Filename, destination, true);
                                    Increment();
                                    if (_cancel)
                                    {
                                        return;
                                    }
                                }
                                // A mosaic folder left empty after this filter is removed; when
                                // targetMosaic is lights itself, an empty lights folder is removed
                                // as well.
                                if (!Directory.GetFileSystemEntries(targetMosaic).Any())
                                {
                                    Directory.Delete(targetMosaic, true);
                                }
                            }
                        }
                    }
                    if (_cancel)
                    {
                        return;
                    }
                }
                if (_exports[2])
                {
                    // Calibration frames come from the first Source.Biases entry with the same
                    // Date as the night; with none, nothing is copied.
                    NightShotDataModel biases = MainViewModel.Instance.Source.Biases.Where(p => p.Date == _data.Date).FirstOrDefault();
                    if (biases != null)
                    {
                        foreach (AstroFileDataModel file in biases.Files)
                        {
                            if (_data.Datas != null)
                            {
                                // The ignore list of the night being exported is applied to its
                                // calibration frames as well.
                                if (_data.Datas.FilesToIgnore.Contains(file.NameWithoutExtension.ToLower()))
                                {
                                    continue;
                                }
                            }
                            SetCurrentFile(Path.GetFileName(file.Filename));
                            // Calibration frames go flat into their folder, with no per-filter
                            // subfolders.
                            File.Copy(file.Filename, Path.Combine(pathBiases, Path.GetFileName(file.Filename)), true);
                            Increment();
                            if (_cancel)
                            {
                                return;
                            }
                        }
                    }
                }
                if (_exports[3])
                {
                    // Darks follow the same Date lookup and copy pattern as biases.
                    NightShotDataModel darks = MainViewModel.Instance.Source.Darks.Where(p => p.Date == _data.Date).FirstOrDefault();
                    if (darks != null)
                    {
                        foreach (AstroFileDataModel file in darks.Files)
                        {
                            if (_data.Datas != null)
                            {
                                if (_data.Datas.FilesToIgnore.Contains(file.NameWithoutExtension.ToLower()))
                                {
                                    continue;
                                }
                            }
                            SetCurrentFile(Path.GetFileName(file.Filename));
                            File.Copy(file.Filename, Path.Combine(pathDarks, Path.GetFileName(file.Filename)), true);
                            Increment();
                            if (_cancel)
                            {
                                return;
                            }
                        }
                    }
                }
                if (_exports[4])
                {
                    // Flats follow the same Date lookup and copy pattern as biases.
                    NightShotDataModel flats = MainViewModel.Instance.Source.Flats.Where(p => p.Date == _data.Date).FirstOrDefault();
                    if (flats != null)
                    {
                        foreach (AstroFileDataModel file in flats.Files)
                        {
                            if (_data.Datas != null)
                            {
                                if (_data.Datas.FilesToIgnore.Contains(file.NameWithoutExtension.ToLower()))
                                {
                                    continue;
                                }
                            }
                            SetCurrentFile(Path.GetFileName(file.Filename));
                            File.Copy(file.Filename, Path.Combine(pathFlats, Path.GetFileName(file.Filename)), true);
                            Increment();
                            if (_cancel)
                            {
                                return;
                            }
                        }
                    }
                }
                // The executable is started only if the run completed without cancellation or
                // error and the file exists.
                if (_startSiril && File.Exists(MainViewModel.Instance.Settings.SirilExe))
                {
                    // The path is wrapped in quotes so a path containing spaces is passed as one
                    // file name.
                    Process.Start("\"" + MainViewModel.Instance.Settings.SirilExe + "\"");
                }
            }
            catch (Exception ex)
            {
                // An error stops the export at the failing file and is shown to the user.
                CoreMVVM.ShowError(ex);
            }
            finally
            {
                // The popup closes in every case: success, cancellation or failure.
                Close(true);
            }
        }

        #endregion
    }
}
