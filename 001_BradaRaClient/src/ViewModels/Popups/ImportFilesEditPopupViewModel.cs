/*
 * Edits the shared capture properties of a batch of import files in one popup: binning, filter,
 * gain, ISO, temperature and pose. On load, the filter choices are rebuilt from the source's
 * filter list. The current values are then seeded from the files, and a flag is set when the files
 * disagree. Validation writes the chosen values onto every file, refreshes the import source and
 * closes with a true result. A nested quick-filter popup can add a filter; the list is then
 * rebuilt and the new filter is selected by code.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Imports;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups {
    public sealed class ImportFilesEditPopupViewModel : PopupViewModel {
        #region Variables

        /// <summary>
        /// Shared values seeded by AutoDetectValues and written to each file on validation; null
        /// means no value and is written to the files as null.
        /// </summary>
        private long? _currentGain;

        private long? _currentISO;

        private long? _currentTemperature;

        private long? _currentPose;

        private string _currentBinning;

        private SourceFilterDataModel _currentFilter;

        /// <summary>
        /// Set when the files disagree on a seeded property; it triggers an information message on
        /// load and a confirmation question before anything is overwritten.
        /// </summary>
        private bool _invalid;

        /// <summary>
        /// Tree node the files were opened from; HaveFilter and HavePose inspect its runtime type.
        /// </summary>
        private IImport _selection;

        private ImportSourceDataModel _source;

        private List<ImportFileDataModel> _files;

        private List<SourceFilterDataModel> _filters;

        /// <summary>
        /// Fixed binning choices built in the constructor; because the field is readonly, dispose
        /// clears this same list rather than replacing it.
        /// </summary>
        private readonly List<string> _binnings;

        private RelayCommand _filterAddCommand;

        #endregion

        #region Properties

        public List<string> Binnings {
            get {
                return _binnings;
            }
        }

        public string CurrentBinning {
            get {
                return _currentBinning;
            }
            set {
                if(_currentBinning != value) {
                    _currentBinning = value;

                    OnPropertyChanged();
                }
            }
        }

        public SourceFilterDataModel CurrentFilter {
            get {
                return _currentFilter;
            }
            set {
                if(_currentFilter != value) {
                    _currentFilter = value;

                    OnPropertyChanged();
                }
            }
        }

        public long? CurrentGain {
            get {
                return _currentGain;
            }
            set {
                if(_currentGain != value) {
                    // Negative input is stored as 0, so -5 becomes 0; CurrentISO and CurrentPose
                    // apply the same clamp.
                    if(value < 0) {
                        value = 0;
                    }
                    _currentGain = value;

                    OnPropertyChanged();
                }
            }
        }

        public long? CurrentISO {
            get {
                return _currentISO;
            }
            set {
                if(_currentISO != value) {
                    if(value < 0) {
                        value = 0;
                    }
                    _currentISO = value;

                    OnPropertyChanged();
                }
            }
        }

        public long? CurrentPose {
            get {
                return _currentPose;
            }
            set {
                if(_currentPose != value) {
                    if(value < 0) {
                        value = 0;
                    }
                    _currentPose = value;

                    OnPropertyChanged();
                }
            }
        }

        public long? CurrentTemperature {
            get {
                return _currentTemperature;
            }
            set {
                if(_currentTemperature != value) {
                    // Clamped to the range -40 to 50, so 65 is stored as 50 and -55 as -40; null
                    // passes through, because lifted comparisons with null are false.
                    if(value > 50) {
                        value = 50;
                    }
                    else if(value < -40) {
                        value = -40;
                    }
                    _currentTemperature = value;

                    OnPropertyChanged();
                }
            }
        }

        public List<ImportFileDataModel> Files {
            get {
                return _files;
            }
        }

        public ICommand FilterAddCommand {
            get {
                return _filterAddCommand;
            }
        }

        public List<SourceFilterDataModel> Filters {
            get {
                return _filters;
            }
            private set {
                if(_filters != value) {
                    _filters = value;

                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True unless the selection is a dark pose or a Bias or GlobalBias category; a null
        /// selection or any other node type yields true. Validation writes the filter only when
        /// this is true.
        /// </summary>
        public bool HaveFilter {
            get {
                if(_selection is ImportPoseDataModel && ((ImportPoseDataModel)_selection).IsDark) {
                    return false;
                }

                if(_selection is ImportCategoryDataModel) {
                    if(((ImportCategoryDataModel)_selection).Category == FileCategories.Bias || ((ImportCategoryDataModel)_selection).Category == FileCategories.GlobalBias) {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// True only when the selection is a pose node; validation writes the pose only in that
        /// case.
        /// </summary>
        public bool HavePose {
            get {
                if(_selection is ImportPoseDataModel) {
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region Constructors

        public ImportFilesEditPopupViewModel(ImportSourceDataModel source, IImport treeSelection, List<ImportFileDataModel> files) {
            _source = source;
            _selection = treeSelection;
            _files = files;
            _invalid = false;
            // Index 0 is the empty string, followed by Bin1 to Bin6, giving seven choices.
            _binnings = new List<string> { string.Empty };
            for(int i = 1; i <= 6; i++) {
                _binnings.Add($"Bin{i}");
            }
        }

        #endregion

        #region Methods


        /// <summary>
        /// Seeds each shared value from the first file that has one and sets _invalid when a later
        /// file differs from the seeded value. Example: gains 100, null, 200 seed 100, skip the
        /// null, then set the flag on 200. This method reads Filters, so LoadFilters must run
        /// first.
        /// </summary>
        private void AutoDetectValues() {
            foreach(ImportFileDataModel file in _files) {
                if(!string.IsNullOrWhiteSpace(file.Binning) && string.IsNullOrWhiteSpace(_currentBinning)) {
                    CurrentBinning = file.Binning;
                }
                if(!string.IsNullOrWhiteSpace(file.Binning) && _currentBinning != file.Binning) {
                    _invalid = true;
                }

                // Filter codes are matched case-insensitively; if no entry matches, CurrentFilter
                // stays null and the next file that has a filter tries again.
                if(!string.IsNullOrWhiteSpace(file.Filter)) {
                    if(_currentFilter == null || string.IsNullOrWhiteSpace(_currentFilter.Code)) {
                        CurrentFilter = Filters.Where(p => p != null && p.Code != null && p.Code.ToLower() == file.Filter.ToLower()).FirstOrDefault();
                    }
                }

                // A file whose filter code matches no entry does not set the flag; only a
                // different matched entry does.
                if(!string.IsNullOrWhiteSpace(file.Filter) && _currentFilter != null && !string.IsNullOrWhiteSpace(_currentFilter.Code)) {
                    SourceFilterDataModel filter = Filters.Where(p => p.Code != null && p.Code.ToLower() == file.Filter.ToLower()).FirstOrDefault();
                    if(filter != null && filter != _currentFilter) {
                        _invalid = true;
                    }
                }

                if(file.Gain != null && _currentGain == null) {
                    CurrentGain = file.Gain;
                }
                if(file.Gain != null && _currentGain != file.Gain) {
                    _invalid = true;
                }
                if(file.ISO != null && _currentISO == null) {
                    CurrentISO = file.ISO;
                }
                if(file.ISO != null && _currentISO != file.ISO) {
                    _invalid = true;
                }

                if(file.Pose != null && _currentPose == null) {
                    CurrentPose = file.Pose;
                }
                if(file.Pose != null && _currentPose != null && _currentPose != file.Pose) {
                    _invalid = true;
                }

                if(file.Temperature != null && _currentTemperature == null) {
                    CurrentTemperature = file.Temperature;
                }
                if(file.Temperature != null && _currentTemperature != file.Temperature) {
                    _invalid = true;
                }
            }

            // The disagreement is reported once, after the loop, rather than once per file.
            if(_invalid) {
                CoreMVVM.ShowInformation("Tous les fichiers en édition n'ont pas les même propriétés, si vous valider les changements tous sera uniformisé.");
            }
        }

        /// <summary>
        /// Disposes the previous entries before rebuilding, so items from an earlier list must not
        /// be used after a reload. Entry 0 is a default-constructed model, and validation writes
        /// null for any entry whose code is blank.
        /// </summary>
        private void LoadFilters() {
            if(_filters != null) {
                foreach(SourceFilterDataModel current in _filters) {
                    current.Dispose();
                }
            }
            List<SourceFilterDataModel> filters = new List<SourceFilterDataModel> { new SourceFilterDataModel() };
            foreach(DataFilter filter in MainViewModel.Instance.Source.Commands.FilterList()) {
                filters.Add(new SourceFilterDataModel(filter));
            }
            // Assigning through the property raises the change notification, so the view binds to
            // the new list.
            Filters = filters;
        }

        /// <summary>
        /// Opens the quick-filter popup; PopupFilterClose handles its result.
        /// </summary>
        private void OnFilterAddCommandExecute(object parameter) {
            try {
                MainViewModel.Instance.PopupOpen<QuickFilterPopupViewModel>(PopupFilterClose);
            }
            catch(Exception Ex) {
                CoreMVVM.ShowError(Ex);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// On a true result the filter list is rebuilt so that it contains the newly added filter,
        /// and the entry whose code equals the returned Filter value is selected. This match is
        /// case-sensitive, unlike the one in AutoDetectValues; if nothing matches, CurrentFilter is
        /// left null.
        /// </summary>
        private void PopupFilterClose(PopupViewModel popup) {
            try {
                if(popup.Result == true) {
                    LoadFilters();
                    if(popup.Values.ContainsKey("Filter") == true) {
                        CurrentFilter = Filters.Where(p => p.Code == (string)popup.Values["Filter"]).FirstOrDefault();
                    }
                }
            }
            catch(Exception ex) {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Clears the files list received in the constructor; because only the reference was
        /// stored, this empties the caller's list object as well. Filter entries are disposed,
        /// while binnings are only cleared.
        /// </summary>
        protected override void OnDispose() {
            _source = null;
            _selection = null;
            _currentFilter = null;
            if(_files != null) {
                _files.Clear();
                _files = null;
            }
            if(_binnings != null) {
                _binnings.Clear();
            }
            if(_filters != null) {
                foreach(SourceFilterDataModel current in _filters) {
                    current.Dispose();
                }
                _filters.Clear();
                _filters = null;
            }
        }
        protected override void OnInitializeCommand() {
            _filterAddCommand = new RelayCommand(OnFilterAddCommandExecute);
        }

        protected override void OnLoadedCommandExecute(object parameter) {
            try {
                // Filters are loaded before values are detected, because AutoDetectValues looks up
                // filters in that list.
                LoadFilters();
                AutoDetectValues();
            }
            catch(Exception ex) {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Gain and ISO are mutually exclusive: if both are set, a warning is shown and nothing is
        /// written. If the files disagreed, the user must answer Yes before every file is
        /// overwritten.
        /// </summary>
        protected override async void OnValidateCommandExecute(object parameter) {
            try {
                if(_currentGain != null && _currentISO != null) {
                    CoreMVVM.ShowWarning("Vous ne pouvez pas saisir en même temps du gain et de l'iso.");
                }
                else {
                    if(_invalid == true) {
                        MessageBoxResult result = await CoreMVVM.ShowQuestionAsync("Vos fichiers ont des propriétés différente, voulez-vous vraiment tout écraser ?");
                        if(result != MessageBoxResult.Yes) {
                            return;
                        }
                    }

                    // Each file is deselected and receives all shared values, nulls included;
                    // filter and pose are written only when HaveFilter and HavePose allow it.
                    foreach(ImportFileDataModel file in _files) {
                        file.IsSelected = false;
                        file.Binning = _currentBinning;
                        file.Gain = _currentGain;
                        file.ISO = _currentISO;
                        file.Temperature = _currentTemperature;
                        if(HaveFilter == true) {
                            // A missing entry or a blank filter code is stored as null.
                            file.Filter = _currentFilter != null && !string.IsNullOrWhiteSpace(_currentFilter.Code) ? _currentFilter.Code : null;
                        }
                        if(HavePose == true) {
                            file.Pose = _currentPose;
                        }
                    }

                    // The source is refreshed once, after every file has changed and before the
                    // popup closes with a true result.
                    _source.Refresh();

                    Close(true);
                }
            }
            catch(Exception ex) {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion
    }
}
