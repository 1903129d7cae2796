/*
 * Lets the user step through one night's astronomy image files, view each one as a stretched
 * picture, and mark files to be ignored. Choosing a source builds a sorted file list from the
 * night or from the shared calibration sets, then selects the first file. Each index change loads
 * the chosen file's primary FITS data unit on a background thread. The result is converted to a
 * bitmap on the UI thread, but only if that file is still the selected one. Toggling the mark
 * edits the night's ignore list and saves it through the application's shared source.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MediaFormat = System.Windows.Media.PixelFormat;
using TA.ObjectOrientedAstronomy.FlexibleImageTransportSystem;
using System.Drawing.Imaging;
using CC = BradaRa.Client.ViewModels.Core.CoreMVVM;

#pragma warning disable CA1416

namespace BradaRa.Client.ViewModels.Popups
    {

    /// <summary>
    /// Popup view model class
    /// </summary>
    public sealed class FitsCheckerPopupViewModel : PopupViewModel
        {

        /// <summary>
        /// One-based position of the shown file in _files, where 0 means nothing is selected;
        /// ViewIndex reads the file at _currentIndex - 1.
        /// </summary>
        private Int32 _currentIndex;
        /// <summary>
        /// Stretch settings used when FITS data becomes a bitmap. They are read on the UI thread at
        /// conversion time, so a value changed while a load is running still applies to that load's
        /// result.
        /// </summary>
        private HistogramStretch _histogram;
        private SourceTypes _currentSource;
        private ImageSource _currentImage;
        /// <summary>
        /// Stays null while an image is loading and is set only when the load for the selected file
        /// finishes, so the ignore toggle and histogram reloads do nothing in between.
        /// </summary>
        private AstroFileDataModel _current;
        /// <summary>
        /// The night being checked; its Datas record may be null until the first ignore toggle
        /// creates it.
        /// </summary>
        private readonly NightShotDataModel _data;
        private List<AstroFileDataModel> _files;
        private readonly List<SourceTypes> _sources;
        private RelayCommand _actionCommand;
        private RelayCommand _nextCommand;
        private RelayCommand _previousCommand;
        private RelayCommand _fullScreenCommand;

        /// <summary>
        /// Action command property
        /// </summary>
        public ICommand ActionCommand
            {
            get { return _actionCommand; }
            }

        /// <summary>
        /// Checkmark
        /// </summary>
        public bool CheckMark
            {
            // True when the current file's lowercased name without extension is in the night's
            // ignore list; false when the night has no info record or no file is shown.
            get { return _data.Datas != null && _current != null ? _data.Datas.FilesToIgnore.Contains(_current.NameWithoutExtension.ToLower()) : false; }
            }

        /// <summary>
        /// Current property
        /// </summary>
        public AstroFileDataModel Current
            {
            get { return _current; }
            set
                {
                if (_current != value)
                    {
                    _current = value;
                    OnPropertyChanged(nameof(Current));
                    // CheckMark is derived from the current file, so it is raised together with
                    // Current.
                    OnPropertyChanged(nameof(CheckMark));
                    }
                }
            }

        /// <summary>
        /// Current image property
        /// </summary>
        public ImageSource CurrentImage
            {
            get { return _currentImage; }
            set
                {
                if (_currentImage != value)
                    {
                    _currentImage = value;
                    OnPropertyChanged(nameof(CurrentImage));
                    }
                }
            }

        /// <summary>
        /// Index property
        /// </summary>
        public Int32 CurrentIndex
            {
            get { return _currentIndex; }
            set
                {
                if (_currentIndex != value)
                    {
                    _currentIndex = value;
                    OnPropertyChanged(nameof(CurrentIndex));
                    // An index set from outside, for example by a bound selector, is clamped and
                    // loads that file through ViewIndex.
                    ViewIndex();
                    }
                }
            }

        /// <summary>
        /// Current source property
        /// </summary>
        public SourceTypes CurrentSource
            {
            get { return _currentSource; }
            set
                {
                if (_currentSource != value)
                    {
                    _currentSource = value;
                    OnPropertyChanged(nameof(CurrentSource));
                    // Rebuilding the list also resets the selection and loads the first file of
                    // the new source.
                    BuildFileList(_currentSource);
                    }
                }
            }

        /// <summary>
        /// Data property
        /// </summary>
        public NightShotDataModel Data
            {
            get { return _data; }
            }

        /// <summary>
        /// Files property
        /// </summary>
        public List<AstroFileDataModel> Files
            {
            get { return _files; }
            set
                {
                if (_files != value)
                    {
                    _files = value;
                    OnPropertyChanged(nameof(Files));
                    }
                }
            }

        /// <summary>
        /// Full screen command property
        /// </summary>
        public ICommand FullScreenCommand
            {
            get { return _fullScreenCommand; }
            }

        /// <summary>
        /// Histogram black point property
        /// </summary>
        public double HistogramBlack
            {
            get { return _histogram.BlackPoint; }
            set
                {
                if (_histogram.BlackPoint != value)
                    {
                    _histogram.BlackPoint = value;
                    OnPropertyChanged(nameof(HistogramBlack));
                    // Restretches by reloading the shown file. While a load is running, Current is
                    // null and this is skipped, but that running load converts with the new value
                    // anyway.
                    if (_current != null)
                        LoadImageFromThread(_current);
                    }
                }
            }

        /// <summary>
        /// Histogram white point property
        /// </summary>
        public double HistogramWhite
            {
            get { return _histogram.WhitePoint; }
            set
                {
                if (_histogram.WhitePoint != value)
                    {
                    _histogram.WhitePoint = value;
                    OnPropertyChanged(nameof(HistogramWhite));
                    if (_current != null)
                        LoadImageFromThread(_current);
                    }
                }
            }

        /// <summary>
        /// Is next property
        /// </summary>
        public Boolean IsNext
            {
            // Uses the one-based index: with 3 files this is true at index 2 and false at index 3,
            // even though the next command wraps around.
            get { return _files != null ? _currentIndex < _files.Count : false; }
            }

        /// <summary>
        /// Is previous property
        /// </summary>
        public Boolean IsPrevious
            {
            // True from the second file onward, because the index is one-based.
            get { return _files != null ? _currentIndex > 1 : false; }
            }

        /// <summary>
        /// Sources property
        /// </summary>
        public List<SourceTypes> Sources
            {
            get { return _sources; }
            }

        /// <summary>
        /// Next command property
        /// </summary>
        public ICommand NextCommand
            {
            get { return _nextCommand; }
            }

        /// <summary>
        /// Previous command property
        /// </summary>
        public ICommand PreviousCommand
            {
            get { return _previousCommand; }
            }

        /// <summary>
        /// Default public constructor
        /// </summary>
        /// <param name="data">Night shot data model</param>
        public FitsCheckerPopupViewModel(NightShotDataModel data)
            {
            _data = data;
            _currentIndex = 0;
            // Light is the first source shown; its list is built when the view is loaded.
            _currentSource = SourceTypes.Light;
            _histogram = new HistogramStretch();
            _histogram.StretchMethod = HistogramShape.Linear;
            _histogram.WhitePoint = 32000;
            _histogram.BlackPoint = 6000;
            // Order of the source choices offered; each one has a matching branch in
            // BuildFileList.
            _sources = new List<SourceTypes>() { SourceTypes.Light, SourceTypes.Mosaic, SourceTypes.Dark, SourceTypes.Bias, SourceTypes.Flat };
            }

        /// <summary>
        /// Command initialization method
        /// </summary>
        protected override void OnInitializeCommand()
            {
            _actionCommand = new RelayCommand(OnActionCommandExecute);
            _nextCommand = new RelayCommand(OnNextCommandExecute);
            _previousCommand = new RelayCommand(OnPreviousCommandExecute);
            _fullScreenCommand = new RelayCommand(OnFullscreenCommandExecute);
            }

        /// <summary>
        /// Keys binding initialization method
        /// </summary>
        protected override void OnInitializeKeyStates()
            {
            // Space toggles the ignore mark and Enter opens full screen; Left and Right step with
            // wrap-around.
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(Key.Escape, CancelCommand));
            _keyStates.Add(new KeyState(Key.Left, PreviousCommand));
            _keyStates.Add(new KeyState(Key.Right, NextCommand));
            _keyStates.Add(new KeyState(Key.Space, ActionCommand));
            _keyStates.Add(new KeyState(Key.Enter, FullScreenCommand));
            }

        /// <summary>
        /// Loaded command execute event handler
        /// </summary>
        /// <param name="parameter">Event parameter</param>
        protected override void OnLoadedCommandExecute(Object parameter)
            {
            try
                {
                // The first list build happens on load rather than in the constructor, and any
                // error is shown to the user instead of being thrown.
                BuildFileList(_currentSource);
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        /// <summary>
        /// Build file list method
        /// </summary>
        /// <param name="source">Source type</param>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Default error handler")]
        public void BuildFileList(SourceTypes source)
            {
            // Collects the files for the source into a new list, sorts it, publishes it, and
            // resets the selection before choosing the first file.
            var files = new List<AstroFileDataModel>();
            if (source == SourceTypes.Light)
                {
                foreach (AstroFileDataModel file in _data.Files)
                    files.Add(file);
                }
            else if (source == SourceTypes.Mosaic)
                {
                foreach (var mos in _data.Mosaics)
                    foreach (var file in mos.Files)
                        files.Add(file);
                }
            else if (source == SourceTypes.Dark)
                {
                // Calibration frames come from the shared application source: the first set whose
                // Date equals this night's Date. If none matches, the list stays empty.
                var d = MainViewModel.Instance.Source.Darks.Where(p => p.Date == _data.Date).FirstOrDefault();
                if (d != null)
                    files.AddRange(d.Files);
                }
            else if (source == SourceTypes.Bias)
                {
                var d = MainViewModel.Instance.Source.Biases.Where(p => p.Date == _data.Date).FirstOrDefault();
                if (d != null)
                    files.AddRange(d.Files);
                }
            else if (source == SourceTypes.Flat)
                {
                var d = MainViewModel.Instance.Source.Flats.Where(p => p.Date == _data.Date).FirstOrDefault();
                if (d != null)
                    files.AddRange(d.Files);
                }
            // Sorting relies on AstroFileDataModel's own ordering, so the type must be comparable.
            files.Sort();
            Files = files;
            Current = null;
            CurrentImage = null;
            // The index is forced to 0 first so that setting it to 1 always differs from the old
            // value. That way the setter's ViewIndex runs even when the previous list was also at
            // index 1.
            CurrentIndex = 0;
            // Clears any loading state left by an earlier image. With an empty list no load
            // follows and the view stays blank.
            IsLoading = false;
            if (Files.Count > 0)
                CurrentIndex = 1;
            }

        /// <summary>
        /// Image source from bitmap method
        /// </summary>
        public ImageSource ImageSourceFromBitmap(System.Drawing.Bitmap bmp)
            {
            // Encodes the bitmap to JPEG in memory so WPF's BitmapImage can decode it. The stream
            // is rewound first because Save leaves its position at the end.
            var stream = new MemoryStream();
            bmp.Save(stream, ImageFormat.Jpeg);
            var image = new BitmapImage();
            image.BeginInit();
            stream.Seek(0, SeekOrigin.Begin);
            image.StreamSource = stream;
            image.EndInit();
            return image;
            }

        /// <summary>
        /// Load image from thread method
        /// </summary>
        /// <param name="file">Astronomic file data model</param>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Default error handler")]
        private void LoadImageFromThread(AstroFileDataModel file)
            {
            try
                {
                // Current is cleared before the thread starts, so the file counts as not yet shown
                // until LoadImage sets it again.
                IsLoading = true;
                Current = null;
                // Keeps the file read off the UI thread; as a background thread it does not keep
                // the process alive on exit.
                new Thread(() => { LoadImage(file); }) { Priority = ThreadPriority.Normal, IsBackground = true }.Start();
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        /// <summary>
        /// Load image method
        /// </summary>
        /// <param name="file">Astronomic file data model</param>
        [SuppressMessage("Design", "CA1031")]
        private async void LoadImage(AstroFileDataModel file)
            {
            try
                {
                FitsHeaderDataUnit? primaryHdu = null;
                // The file stream is closed once the primary header data unit is read; the
                // conversion only uses the parsed unit.
                using (var stream = File.OpenRead(file.Filename))
                    {
                    var reader = new FitsReader(stream);
                    primaryHdu = await reader.ReadPrimaryHeaderDataUnit().ConfigureAwait(true);
                    }
                // The result is applied through the UI dispatcher because bound properties and WPF
                // image objects belong to the UI thread.
                CoreMVVM.SafeUIDispatch(() =>
                {
                    // Drops stale results. If the user pressed Right twice quickly, the first load
                    // finishes while the index already points further on, so its file no longer
                    // matches and is discarded. IsLoading then stays true until the newer load
                    // completes.
                    if (_files.ElementAtOrDefault(_currentIndex - 1) != file)
                        return;
                    Current = file;
                    // Converts using the histogram settings as they stand at this moment, not as
                    // they were when the load began.
                    CurrentImage = ImageSourceFromBitmap(BitmapConverter.ToWindowsBitmap(primaryHdu, _histogram));
                    IsLoading = false;
                });
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        /// <summary>
        /// Action command execute event handler
        /// </summary>
        /// <param name="parameter">Event parameter</param>
        private void OnActionCommandExecute(Object parameter)
            {
            try
                {
                // Nothing is toggled while an image is loading or when no file is shown.
                if (_current == null) return;
                // The night info record is created on first use for this night's date and added to
                // the shared list, so later lookups find it.
                if (_data.Datas == null)
                    {
                    _data.Datas = new NightInfoDataModel(new NightInfo() { Date = _data.Date });
                    MainViewModel.Instance.Source.NightInfos.Add(_data.Datas);
                    }
                // Names are compared in lower case, the same way CheckMark reads them.
                if (_data.Datas.FilesToIgnore.Contains(_current.NameWithoutExtension.ToLower()))
                    _data.Datas.FilesToIgnore.Remove(_current.NameWithoutExtension.ToLower());
                else
                    _data.Datas.FilesToIgnore.Add(_current.NameWithoutExtension.ToLower());
                // The night info is saved after every toggle.
                MainViewModel.Instance.Source.CreateOrSaveNightInfo(_data.Datas.GetData());
                OnPropertyChanged(nameof(CheckMark));
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        /// <summary>
        /// Full screen command execute event handler
        /// </summary>
        /// <param name="parameter">Event parameter</param>
        private void OnFullscreenCommandExecute(Object parameter)
            {
            try
                {
                // The full screen view receives this view model, so it works on the same list,
                // index and commands.
                MainViewModel.Instance.ContentFullScreen = new FitsCheckerFullScreenViewModel(this);
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        /// <summary>
        /// Next command execute event handler
        /// </summary>
        /// <param name="parameter">Event parameter</param>
        private void OnNextCommandExecute(Object parameter)
            {
            try
                {
                // A negative index is left untouched.
                if (_currentIndex < 0)
                    return;
                // The field is changed directly, bypassing the setter, so the change notice and
                // ViewIndex are raised by hand below.
                _currentIndex++;
                // Wraps past the last file: with 3 files, index 3 becomes 4, which exceeds the
                // count, so setting 1 through the setter loads the first file.
                if (_currentIndex > _files.Count)
                    CurrentIndex = 1;
                else
                    {
                    OnPropertyChanged(nameof(CurrentIndex));
                    ViewIndex();
                    }
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        /// <summary>
        /// Previous command execute event handler
        /// </summary>
        /// <param name="parameter">Event parameter</param>
        private void OnPreviousCommandExecute(Object parameter)
            {
            try
                {
                if (_currentIndex < 0)
                    return;
                _currentIndex--;
                // Wraps before the first file: index 1 becomes 0, so the setter moves to the last
                // file, for example 3 of 3.
                if (_currentIndex < 1)
                    CurrentIndex = _files.Count;
                else
                    {
                    OnPropertyChanged(nameof(CurrentIndex));
                    ViewIndex();
                    }
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        /// <summary>
        /// View index method
        /// </summary>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Default error handler")]
        private void ViewIndex()
            {
            try
                {
                // With an empty list there is nothing to show and the index is left as it is.
                if (_files.Count < 1)
                    return;
                // Clamps the index into 1..Count before reading; for example, 5 with 3 files
                // becomes 3.
                if (_currentIndex < 1)
                    {
                    _currentIndex = 1;
                    OnPropertyChanged(nameof(CurrentIndex));
                    }
                if (_currentIndex > _files.Count)
                    {
                    _currentIndex = _files.Count;
                    OnPropertyChanged(nameof(CurrentIndex));
                    }
                // Loads the file at the one-based index, then refreshes IsPrevious and IsNext for
                // the new position.
                LoadImageFromThread(_files[_currentIndex - 1]);
                OnPropertyChanged(nameof(IsPrevious));
                OnPropertyChanged(nameof(IsNext));
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        }

    }
