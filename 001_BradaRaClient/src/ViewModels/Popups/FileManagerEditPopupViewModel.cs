/*
 * Edits shared acquisition properties (binning, filter, gain or ISO, temperature, pose and stack)
 * on several files of one category at once. On load it builds the filter list from the data
 * source. It then scans the files to prefill each field with the first value found, and flags the
 * set as mixed when values differ. The Have* properties decide from the category which fields
 * validation writes back. Validation copies those fields onto every file and calls each file's
 * Update. Adding a filter opens a quick filter popup and then reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.FileManager;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class FileManagerEditPopupViewModel : PopupViewModel
    {
        #region Fields

        private bool _currentIsStacked;
        private long? _currentStack;
        private long? _currentGain;
        private long? _currentISO;
        private long? _currentTemperature;
        private long? _currentPose;
        private string _currentBinning;
        private FileCategories _category;
        private SourceFilterDataModel _currentFilter;
        /// <summary>
        /// Set by AutoDetectValues when the files disagree on any field. When it is set, validation
        /// asks for confirmation before overwriting.
        /// </summary>
        private bool _invalid;
        private List<FileManagerFileDataModel> _files;
        private List<SourceFilterDataModel> _filters;
        /// <summary>
        /// Holds an empty entry first, then Bin1 through Bin6, so seven items in all.
        /// </summary>
        private readonly List<string> _binnings;
        private RelayCommand _filterAddCommand;

        #endregion

        #region Properties

        public List<string> Binnings
        {
            get
            {
                return _binnings;
            }
        }

        public string CurrentBinning
        {
            get
            {
                return _currentBinning;
            }
            set
            {
                if (_currentBinning != value)
                {
                    _currentBinning = value;
                    OnPropertyChanged(nameof(CurrentBinning));
                }
            }
        }

        public SourceFilterDataModel CurrentFilter
        {
            get
            {
                return _currentFilter;
            }
            set
            {
                if (_currentFilter != value)
                {
                    _currentFilter = value;
                    OnPropertyChanged(nameof(CurrentFilter));
                }
            }
        }

        public long? CurrentGain
        {
            get
            {
                return _currentGain;
            }
            set
            {
                if (_currentGain != value)
                {
                    // Negative gain is clamped to 0. Null passes through, because a lifted
                    // comparison with null is false.
                    if(value < 0)
                        value = 0;
                    _currentGain = value;
                    OnPropertyChanged(nameof(CurrentGain));
                }
            }
        }

        public long? CurrentISO
        {
            get
            {
                return _currentISO;
            }
            set
            {
                if (_currentISO != value)
                {
                    // ISO uses the same clamp as gain: a negative value becomes 0 and null stays
                    // null.
                    if (value < 0)
                        value = 0;
                    _currentISO = value;
                    OnPropertyChanged(nameof(CurrentISO));
                }
            }
        }

        public long? CurrentPose
        {
            get
            {
                return _currentPose;
            }
            set
            {
                if (_currentPose != value)
                {
                    if(value < 0)
                        value = 0;
                    _currentPose = value;
                    OnPropertyChanged(nameof(CurrentPose));
                }
            }
        }

        public long? CurrentTemperature
        {
            get
            {
                return _currentTemperature;
            }
            set
            {
                if (_currentTemperature != value)
                {
                    // Temperature is clamped to the range -40 to 50, so 60 becomes 50 and -55
                    // becomes -40. The equality check runs before the clamp, so PropertyChanged is
                    // raised even when the clamped value equals the stored one.
                    if (value > 50)
                        value = 50;
                    else if (value < -40)
                        value = -40;
                    
                    _currentTemperature = value;
                    OnPropertyChanged(nameof(CurrentTemperature));
                }
            }
        }

        public List<FileManagerFileDataModel> Files
        {
            get
            {
                return _files;
            }
        }      

        public ICommand FilterAddCommand
        {
            get
            {
                return _filterAddCommand;
            }
        }

        public List<SourceFilterDataModel> Filters
        {
            get
            {
                return _filters;
            }
            private set
            {
                if (_filters != value)
                {
                    _filters = value;
                    OnPropertyChanged(nameof(Filters));
                }
            }
        }

        /// <summary>
        /// The Have* properties form the category table: binning and filter apply to Light, Mosaic
        /// and Flat; ISO or gain and temperature apply to Light and Mosaic; pose applies to Light,
        /// Mosaic, Dark and GlobalDark; stack applies only to Light.
        /// </summary>
        public bool HaveBinning
        {
            get
            {
                if (_category == FileCategories.Light || _category == FileCategories.Mosaic || _category == FileCategories.Flat)
                    return true;
                return false;
            }
        }

        public bool HaveFilter
        {
            get
            {
                if (_category == FileCategories.Light || _category == FileCategories.Mosaic || _category == FileCategories.Flat)
                    return true;
                return false;
            }
        }

        public bool HaveISOGain
        {
            get
            {
                if (_category == FileCategories.Light || _category == FileCategories.Mosaic)
                    return true;
                return false;
            }
        }

        public bool HavePose
        {
            get
            {
                if (_category == FileCategories.Light || _category == FileCategories.Mosaic || _category == FileCategories.Dark || _category == FileCategories.GlobalDark)
                    return true;
                return false;
            }
        }

        public bool HaveStack
        {
            get
            {
                if (_category == FileCategories.Light)
                    return true;
                return false;
            }
        }

        public bool HaveTemperature
        {
            get
            {
                if (_category == FileCategories.Light || _category == FileCategories.Mosaic)
                    return true;
                return false;
            }
        }

        public bool IsStacked
        {
            get
            {
                return _currentIsStacked;
            }
            set
            {
                if (_currentIsStacked != value)
                {
                    _currentIsStacked = value;
                    OnPropertyChanged(nameof(IsStacked));
                }
            }
        }

        public long? Stack
        {
            get
            {
                return _currentStack;
            }
            set
            {
                if (_currentStack != value)
                {
                    _currentStack = value;
                    OnPropertyChanged(nameof(Stack));
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The category is only set here, so the Have* answers stay fixed for the popup's lifetime.
        /// The files list is kept by reference.
        /// </summary>
        public FileManagerEditPopupViewModel(FileCategories category, List<FileManagerFileDataModel> files)
        {
            _files = files;
            _invalid = false;
            _category = category;
            _binnings = new List<string>();
            _binnings.Add(string.Empty);
            for(int i = 1; i <= 6; i++)
                _binnings.Add("Bin" + i.ToString());
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Disposing also disposes each edited file and clears the list, which is the same list
        /// instance the caller passed in.
        /// </summary>
        protected override void OnDispose()
        {
            _currentFilter = null;
            if(_files != null)
            {
                foreach(FileManagerFileDataModel file in _files)
                    file.Dispose();
                _files.Clear();
                _files = null;
            }
            if (_filters != null)
            {
                foreach (SourceFilterDataModel filter in _filters)
                    filter.Dispose();
                _filters.Clear();
                _filters = null;
            }
        }

        protected override void OnInitializeCommand()
        {
            _filterAddCommand = new RelayCommand(OnFilterAddCommandExecute);
        }
        /// <summary>
        /// Filters must load first, because AutoDetectValues looks up each file's filter by code in
        /// _filters.
        /// </summary>
        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                LoadFilters();
                AutoDetectValues();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        protected override async void OnValidateCommandExecute(object parameter)
        {
            try
            {
                // Gain and ISO are mutually exclusive. If both are filled, whatever the category,
                // a warning is shown and nothing is written.
                if(_currentGain != null && _currentISO != null)
                {
                    CoreMVVM.ShowWarning("Vous ne pouvez pas saisir en même temps du gain et de l'iso.");
                    return;
                }

                // When the files disagreed on load, the user must answer Yes before every file is
                // overwritten. Any other answer returns and leaves the popup open.
                if(_invalid && await CoreMVVM.ShowQuestionAsync("Vos fichiers ont des propriétés différente, voulez-vous vraiment tout écraser ?", false) != System.Windows.MessageBoxResult.Yes)
                    return;

                foreach (FileManagerFileDataModel file in _files)
                {
                    // Each file is deselected and its Update is called, whatever the category.
                    file.IsSelected = false;
                    if (HaveBinning)
                    {
                        file.Binning = _currentBinning;
                    }
                    if (HaveISOGain)
                    {
                        // Both values are written, so a null gain or ISO replaces whatever the
                        // file held.
                        file.Gain = _currentGain;
                        file.ISO = _currentISO;
                    }
                    if (HaveTemperature)
                    {
                        file.Temperature = _currentTemperature;
                    }
                    if (HaveFilter)
                    {
                        file.Filter = _currentFilter;
                    }
                    if (HavePose)
                    {
                        file.Pose = _currentPose;
                    }
                    if (HaveStack)
                    {
                        file.Stack = _currentStack;
                        file.IsStacked = _currentIsStacked;
                    }
                    file.Update();
                }
                Close(true);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Walks the files once. It fills each empty field from the first file that has a value,
        /// and sets _invalid when a later file differs. For example, gains 100, 100 and 200 prefill
        /// 100, and the third file marks the set as mixed. The setter clamps can also cause a
        /// mismatch: a file at 60 degrees prefills 50, and 50 then differs from 60.
        /// </summary>
        private void AutoDetectValues()
        {
            // Collects the distinct stack values seen so far, null included.
            List<long?> stacks = new List<long?>();
            foreach(FileManagerFileDataModel file in _files)
            {
                if(!string.IsNullOrWhiteSpace(file.Binning) && string.IsNullOrWhiteSpace(_currentBinning))
                {
                    CurrentBinning = file.Binning;
                }
                if(!string.IsNullOrWhiteSpace(file.Binning) && _currentBinning != file.Binning)
                {
                    _invalid = true;
                }

                if (file.Filter != null)
                {
                    if (_currentFilter == null || string.IsNullOrWhiteSpace(_currentFilter.Code))
                    {
                        // Matching by code ignores case. If no loaded filter matches,
                        // CurrentFilter stays null and the next file that has a filter tries
                        // again.
                        CurrentFilter = _filters.Where(p => p != null && p.Code != null && p.Code.ToLower() == file.Filter.Code.ToLower()).FirstOrDefault();
                    }
                }

                // A file whose filter code matches nothing in the list does not mark the set as
                // mixed, because the lookup returns null.
                if (file.Filter != null && _currentFilter != null  && !string.IsNullOrWhiteSpace(_currentFilter.Code))
                {
                    SourceFilterDataModel filter = _filters.Where(p => p.Code != null && p.Code.ToLower() == file.Filter.Code.ToLower()).FirstOrDefault();
                    if (filter != null && filter != _currentFilter)
                    {
                        _invalid = true;
                    }
                }

                if (file.Gain != null && _currentGain == null)
                {
                    CurrentGain = file.Gain;
                }
                if (file.Gain != null && _currentGain != file.Gain)
                {
                    _invalid = true;
                }

                if (file.ISO != null && _currentISO == null)
                {
                    CurrentISO = file.ISO;
                }
                if (file.ISO != null && _currentISO != file.ISO)
                {
                    _invalid = true;
                }

                if (file.Pose != null && _currentPose == null)
                {
                    CurrentPose = file.Pose;
                }
                if (file.Pose != null && _currentPose != null && _currentPose != file.Pose)
                {
                    _invalid = true;
                }

                if (file.Temperature != null && _currentTemperature == null)
                {
                    CurrentTemperature = file.Temperature;
                }
                if (file.Temperature != null && _currentTemperature != file.Temperature)
                {
                    _invalid = true;
                }

                // Unlike the other fields, stack treats null as a value. For example, stacks null
                // then 5 give two distinct entries, and the set is marked as mixed.
                if (!stacks.Contains(file.Stack))
                {
                    stacks.Add(file.Stack);
                }

                if (file.Stack != null && _currentStack == null)
                {
                    Stack = file.Stack;
                }

                if (_currentStack != file.Stack || stacks.Count > 1)
                {
                    _invalid = true;
                }

                if (file.IsStacked && !IsStacked)
                {
                    IsStacked = true;
                }
                // IsStacked is compared against the first file, and any file that has it set turns
                // the edit value on.
                if(_files[0].IsStacked != file.IsStacked)
                {
                    _invalid = true;
                }
            }
            // The notice is shown once after the scan, and the flag stays set for validation.
            if(_invalid)
                CoreMVVM.ShowInformation("Tous les fichiers en édition n'ont pas les même propriétés, si vous valider les changements tous sera uniformisé.");
        }

        /// <summary>
        /// Disposes the previous models, then builds a new list. Its first item is an empty filter
        /// model, followed by one model per filter returned by the data source.
        /// </summary>
        private void LoadFilters()
        {
            if (_filters != null)
            {
                foreach (SourceFilterDataModel filter in _filters)
                    filter.Dispose();
            }
            List<SourceFilterDataModel> filters = new List<SourceFilterDataModel>();
            filters.Add(new SourceFilterDataModel());
            foreach(DataFilter f in MainViewModel.Instance.Source.Commands.FilterList())
            {
                filters.Add(new SourceFilterDataModel(f));
            }
            Filters = filters;            
        }

        private void OnFilterAddCommandExecute(object parameter)
        {
            try
            {
                MainViewModel.Instance.PopupOpen<QuickFilterPopupViewModel>(PopupFilterClose);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// On a positive result the list is rebuilt. If the popup returned a Filter code, the
        /// matching new model is selected by an exact, case-sensitive comparison of codes.
        /// </summary>
        private void PopupFilterClose(PopupViewModel popup)
        {
            try
            {
                if (popup.Result)
                {
                    LoadFilters();
                    if (popup.Values.ContainsKey("Filter"))
                    {
                        CurrentFilter = _filters.Where(p => p.Code == (string)popup.Values["Filter"]).FirstOrDefault();
                    }
                }
            }
            catch(Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion

    }
}
