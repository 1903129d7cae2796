/*
 * Builds the importable contents of one Autorun folder: the files directly under its Bias, Dark
 * and Flat subfolders, and one target stack per subfolder of Light. The constructor scans the disk
 * once. It leaves a category list null when that category has nothing to import, and it preselects
 * each category it found. The selection flags feed HaveSelection and GetCountToCopy, and every
 * flag change is also pushed to the owning import model so that model's aggregate HaveSelection
 * refreshes. SetSelection applies one mode to this folder, its categories and each light stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class ASIAIRImportAutorunDataModel : BaseDataModel<string>
    {
        #region Fields

        /// <summary>
        /// Folder-level switch; when it is false, HaveSelection and GetCountToCopy ignore every
        /// category flag.
        /// </summary>
        private bool _isSelected;

        private bool _isBiasesSelected;

        private bool _isDarksSelected;

        private bool _isFlatsSelected;

        private bool _isLightsSelected;

        /// <summary>
        /// Owning import model; every setter asks it to re-raise HaveSelection, and it is handed on
        /// to each light stack.
        /// </summary>
        private ASIAIRImportDataModel _parent;

        /// <summary>
        /// The bias, dark and flat lists are null rather than empty when their folder is missing or
        /// yields no importable file, because ExtractFiles never returns an empty list.
        /// </summary>
        private readonly List<AstroFileDataModel> _biases;

        private readonly List<AstroFileDataModel> _darks;

        private readonly List<AstroFileDataModel> _flats;

        /// <summary>
        /// One stack per Light subfolder that holds files; null when no subfolder qualifies.
        /// </summary>
        private readonly List<ASIAIRTargetStackDataModel> _lights;

        #endregion

        #region Properties

        public List<AstroFileDataModel> Biases => _biases;

        public List<AstroFileDataModel> Darks => _darks;

        public List<AstroFileDataModel> Flats => _flats;

        /// <summary>
        /// True only when the folder is selected and at least one category counts; lights count
        /// only if the list exists, the lights flag is on and the Aggregate with | finds at least
        /// one selected stack after visiting every stack.
        /// </summary>
        public bool HaveSelection => _isSelected &&
                                      (_isBiasesSelected ||
                                       _isDarksSelected ||
                                       _isFlatsSelected ||
                                       (_lights != null &&
                                        _isLightsSelected &&
                                        _lights.Aggregate(false, (flag, x) => flag | x.IsSelected)));

        public bool IsBiasesSelected
        {
            get => _isBiasesSelected;
            set
            {
                // Notifications fire only on a real change; HaveSelection is raised here and on
                // the parent because both derive from this flag.
                if (_isBiasesSelected != value)
                {
                    _isBiasesSelected = value;
                    OnPropertyChanged(nameof(IsBiasesSelected));
                    OnPropertyChanged(nameof(HaveSelection));
                    _parent.RaisePropertyChanged(nameof(HaveSelection));
                }
            }
        }

        public bool IsDarksSelected
        {
            get => _isDarksSelected;
            set
            {
                if (_isDarksSelected != value)
                {
                    _isDarksSelected = value;
                    OnPropertyChanged(nameof(IsDarksSelected));
                    OnPropertyChanged(nameof(HaveSelection));
                    _parent.RaisePropertyChanged(nameof(HaveSelection));
                }
            }
        }

        public bool IsFlatsSelected
        {
            get => _isFlatsSelected;
            set
            {
                if (_isFlatsSelected != value)
                {
                    _isFlatsSelected = value;
                    OnPropertyChanged(nameof(IsFlatsSelected));
                    OnPropertyChanged(nameof(HaveSelection));
                    _parent.RaisePropertyChanged(nameof(HaveSelection));
                }
            }
        }

        /// <summary>
        /// Depends on both the lights flag and the folder flag, which is why both of those setters
        /// raise it.
        /// </summary>
        public bool IsLightsEnable => _isLightsSelected && _isSelected;

        public bool IsLightsSelected
        {
            get => _isLightsSelected;
            set
            {
                if (_isLightsSelected != value)
                {
                    _isLightsSelected = value;
                    OnPropertyChanged(nameof(IsLightsSelected));
                    OnPropertyChanged(nameof(IsLightsEnable));
                    OnPropertyChanged(nameof(HaveSelection));
                    _parent.RaisePropertyChanged(nameof(HaveSelection));
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    OnPropertyChanged(nameof(IsLightsEnable));
                    OnPropertyChanged(nameof(HaveSelection));
                    _parent.RaisePropertyChanged(nameof(HaveSelection));
                }
            }
        }

        public List<ASIAIRTargetStackDataModel> Lights => _lights;

        #endregion

        #region Constructors

        /// <summary>
        /// Fields are assigned directly here rather than through the setters, so no change
        /// notification reaches the parent while the parent is still constructing this model.
        /// </summary>
        public ASIAIRImportAutorunDataModel(string data, ASIAIRImportDataModel parent) : base(data)
        {
            _isSelected = true;
            _parent = parent;

            var biasesPath = Path.Combine(_data, "Bias");
            var darksPath = Path.Combine(_data, "Dark");
            var flatsPath = Path.Combine(_data, "Flat");
            var lightsPath = Path.Combine(_data, "Light");

            var files = ExtractFiles(biasesPath);
            if (files != null)
            {
                _biases = new(files);
            }
            files = ExtractFiles(darksPath);
            if (files != null)
            {
                _darks = new(files);
            }
            files = ExtractFiles(flatsPath);
            if (files != null)
            {
                _flats = new(files);
            }
            // Each Light subfolder becomes a stack and stacks with no files are skipped; if none
            // survive, the list reverts to null so a null test alone means no lights.
            if (Directory.Exists(lightsPath))
            {
                var lightsDirectories = Directory.GetDirectories(lightsPath);
                if (lightsDirectories is not null &&
                    lightsDirectories.Length > 0)
                {
                    _lights = new();
                    foreach (var lightsDirectory in lightsDirectories)
                    {
                        var stack = new ASIAIRTargetStackDataModel(lightsDirectory, _parent);
                        if (stack.Files is not null &&
                            stack.Files.Count > 0)
                        {
                            _lights.Add(stack);
                        }
                    }
                    if (_lights.Count < 1)
                    {
                        _lights = null;
                    }
                }
            }
            // Preselects exactly the categories that were found; a folder holding only darks
            // starts with IsDarksSelected true and the other three false.
            _isBiasesSelected = _biases != null;
            _isDarksSelected = _darks != null;
            _isFlatsSelected = _flats != null;
            _isLightsSelected = _lights != null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sums the files in selected, non-null categories plus each light stack's own count; for
        /// example, 3 biases and 5 darks selected, flats off and two stacks reporting 10 and 4 give
        /// 3 + 5 + 10 + 4 = 22, while a deselected folder gives 0.
        /// </summary>
        public int GetCountToCopy()
        {
            var count = 0;
            if (_isSelected)
            {
                if (_isBiasesSelected &&
                    _biases != null)
                {
                    count += _biases.Count;
                }
                if (_isDarksSelected &&
                    _darks != null)
                {
                    count += _darks.Count;
                }
                if (_isFlatsSelected &&
                    _flats != null)
                {
                    count += _flats.Count;
                }
                if (_isLightsSelected &&
                    _lights is not null)
                {
                    foreach (var light in _lights)
                    {
                        count += light.GetCountToCopy();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Each flag is recomputed from its current value by the mode and goes through its setter
        /// so notifications fire; bias, dark and flat flags stay false when their list is null, and
        /// the same mode is then passed to every light stack.
        /// </summary>
        public void SetSelection(SelectionModes state)
        {
            IsSelected = state.ComputeMode(_isSelected);
            IsBiasesSelected = _biases != null && state.ComputeMode(_isBiasesSelected);
            IsDarksSelected = _darks != null && state.ComputeMode(_isDarksSelected);
            IsFlatsSelected = _flats != null && state.ComputeMode(_isFlatsSelected);
            IsLightsSelected = state.ComputeMode(_isLightsSelected);
            if (_lights is not null)
            {
                foreach (var light in _lights)
                {
                    light.SetSelection(state);
                }
            }
        }

        /// <summary>
        /// Returns null for a missing folder, for a folder with no astro files under the OnlyFits
        /// setting, or when every file is invalid or filtered out, so callers test only for null.
        /// </summary>
        private List<AstroFileDataModel> ExtractFiles(string path)
        {
            if (!Directory.Exists(path))
            {
                return null;
            }
            var items = path.GetAstroFiles(MainViewModel.Instance.Settings.OnlyFits);
            if (items is null || items.Length == 0)
            {
                return null;
            }
            var files = new List<AstroFileDataModel>();
            foreach (var item in items)
            {
                var model = new AstroFileDataModel(item);
                if (model.IsValid == false)
                {
                    continue;
                }
                // With DetectFileAlreadyImport off, every valid file is kept; with it on, a file
                // is kept only when the source does not already hold its file name.
                if (!MainViewModel.Instance.Settings.DetectFileAlreadyImport ||
                    (MainViewModel.Instance.Settings.DetectFileAlreadyImport &&
                     MainViewModel.Instance.Source.ExistFile(model.Filename) == false))
                {
                    files.Add(model);
                }
            }
            return files.Count > 0 ? files : null;
        }

        #endregion
    }
}
