/*
 * Builds a selectable import plan for one root directory. It reads calibration files from its
 * Bias, Dark and Flat subfolders, and turns each subfolder of Light into a target stack, kept in
 * either a plain list or a mosaic list. A category that yields nothing stays null, and its
 * selection flag starts true only when it has content. Selection setters notify both this object
 * and the parent import model, so the parent can recompute its own HaveSelection. GetCountToCopy
 * and SetSelection walk the same hierarchy: the plan flag gates every category, and the light
 * categories delegate to each stack.
 */
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BradaRa.Client.DataModels
{
    /// <summary>
    /// One plan per root directory; the path passed to the base is used as _data when the subfolder
    /// paths are combined.
    /// </summary>
    public sealed class ASIAIRImportPlanDataModel : BaseDataModel<String>
    {
        #region Members

        /// <summary>
        /// Master switch: while false, HaveSelection is false and GetCountToCopy returns 0,
        /// whatever the category flags say.
        /// </summary>
        private Boolean _isSelected;
        private Boolean _isBiasesSelected;
        private Boolean _isDarksSelected;
        private Boolean _isFlatsSelected;
        private Boolean _isLightsSelected;
        private Boolean _isLightsMosaicSelected;
        /// <summary>
        /// The calibration lists are null rather than empty when their folder is missing or no file
        /// passes ExtractFiles; code elsewhere in this class treats null as "no such category".
        /// </summary>
        private readonly List<AstroFileDataModel> _biases;
        private readonly List<AstroFileDataModel> _darks;
        private readonly List<AstroFileDataModel> _flats;
        /// <summary>
        /// Stacks from Light subfolders, divided by their IsMosaic flag; either list is null when
        /// no stack of that kind kept any file.
        /// </summary>
        private readonly List<ASIAIRTargetStackDataModel> _lights;
        private readonly List<ASIAIRTargetStackDataModel> _lightsMosaic;
        /// <summary>
        /// Receives a "HaveSelection" notification from every setter, and is also handed to each
        /// stack, so it must not be null.
        /// </summary>
        private readonly ASIAIRImportDataModel _parent;

        #endregion

        #region Properties

        public List<AstroFileDataModel> Biases => _biases;

        public List<AstroFileDataModel> Darks => _darks;

        public List<AstroFileDataModel> Flats => _flats;

        /// <summary>
        /// True only when the plan is selected and some category counts: a calibration flag counts
        /// on its own, but a light category counts only if at least one of its stacks is itself
        /// selected. Example: plan selected, calibration flags off, lights flag on, every stack
        /// deselected gives false.
        /// </summary>
        public Boolean HaveSelection
        {
            get
            {
                if (!_isSelected)
                {
                    return false;
                }
                // Calibration flags are trusted without checking the list, because the constructor
                // and SetSelection keep them false when the list is null.
                var selected = _isBiasesSelected || _isDarksSelected || _isFlatsSelected;
                if (_lights != null && _isLightsSelected)
                {
                    foreach (var light in _lights)
                    {
                        selected |= light.IsSelected;
                    }
                }
                if (_lightsMosaic != null && _isLightsMosaicSelected)
                {
                    foreach (var light in _lightsMosaic)
                    {
                        selected |= light.IsSelected;
                    }
                }
                return selected;
            }
        }

        /// <summary>
        /// Each category setter raises its own name and HaveSelection here, then forwards
        /// HaveSelection to the parent so its aggregate view refreshes too.
        /// </summary>
        public Boolean IsBiasesSelected
        {
            get => _isBiasesSelected;
            set
            {
                if (_isBiasesSelected != value)
                {
                    _isBiasesSelected = value;
                    OnPropertyChanged("IsBiasesSelected");
                    OnPropertyChanged("HaveSelection");
                    _parent.RaisePropertyChanged("HaveSelection");
                }
            }
        }

        public Boolean IsDarksSelected
        {
            get => _isDarksSelected;
            set
            {
                if (_isDarksSelected != value)
                {
                    _isDarksSelected = value;
                    OnPropertyChanged("IsDarksSelected");
                    OnPropertyChanged("HaveSelection");
                    _parent.RaisePropertyChanged("HaveSelection");
                }
            }
        }

        public Boolean IsFlatsSelected
        {
            get => _isFlatsSelected;
            set
            {
                if (_isFlatsSelected != value)
                {
                    _isFlatsSelected = value;
                    OnPropertyChanged("IsFlatsSelected");
                    OnPropertyChanged("HaveSelection");
                    _parent.RaisePropertyChanged("HaveSelection");
                }
            }
        }

        /// <summary>
        /// Derived from two flags, so both the IsLightsSelected and IsSelected setters raise this
        /// name.
        /// </summary>
        public Boolean IsLightsEnable => _isLightsSelected && _isSelected;

        public Boolean IsLightsMosaicEnable => _isLightsMosaicSelected && _isSelected;

        public Boolean IsLightsSelected
        {
            get => _isLightsSelected;
            set
            {
                if (_isLightsSelected != value)
                {
                    _isLightsSelected = value;
                    OnPropertyChanged("IsLightsSelected");
                    // Raised because IsLightsEnable depends on the flag just changed.
                    OnPropertyChanged("IsLightsEnable");
                    OnPropertyChanged("HaveSelection");
                    _parent.RaisePropertyChanged("HaveSelection");
                }
            }
        }

        public Boolean IsLightsMosaicSelected
        {
            get => _isLightsMosaicSelected;
            set
            {
                if (_isLightsMosaicSelected != value)
                {
                    _isLightsMosaicSelected = value;
                    OnPropertyChanged("IsLightsMosaicSelected");
                    OnPropertyChanged("IsLightsMosaicEnable");
                    OnPropertyChanged("HaveSelection");
                    _parent.RaisePropertyChanged("HaveSelection");
                }
            }
        }

        public Boolean IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                    // Both enable properties depend on the master flag, so both are raised
                    // alongside IsSelected.
                    OnPropertyChanged("IsLightsEnable");
                    OnPropertyChanged("IsLightsMosaicEnable");
                    OnPropertyChanged("HaveSelection");
                    _parent.RaisePropertyChanged("HaveSelection");
                }
            }
        }

        public List<ASIAIRTargetStackDataModel> Lights => _lights;

        public List<ASIAIRTargetStackDataModel> LightsMosaic => _lightsMosaic;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds every category from the file system during construction; no category is reloaded
        /// afterwards.
        /// </summary>
        public ASIAIRImportPlanDataModel(String data, ASIAIRImportDataModel parent)
            : base(data)
        {
            // The plan starts selected; the parent is stored before any stack is built, because
            // each stack raises notifications on it.
            _isSelected = true;
            _parent = parent;

            var biasPath = Path.Combine(_data, @"Bias");
            var darkPath = Path.Combine(_data, @"Dark");
            var flatPath = Path.Combine(_data, @"Flat");
            var lightPath = Path.Combine(_data, @"Light");
            var extract = ExtractFiles(biasPath);
            if (extract != null)
            {
                _biases = new List<AstroFileDataModel>(extract);
            }

            extract = ExtractFiles(darkPath);
            if (extract != null)
            {
                _darks = new List<AstroFileDataModel>(extract);
            }

            extract = ExtractFiles(flatPath);
            if (extract != null)
            {
                _flats = new List<AstroFileDataModel>(extract);
            }

            // Each immediate subfolder of Light becomes one stack; a stack whose Files is null or
            // empty is discarded, and the rest go to the mosaic or plain list.
            if (Directory.Exists(lightPath))
            {
                var lightDirs = Directory.GetDirectories(lightPath);
                if (lightDirs != null && lightDirs.Length > 0)
                {
                    _lights = new List<ASIAIRTargetStackDataModel>();
                    _lightsMosaic = new List<ASIAIRTargetStackDataModel>();
                    foreach (var lightDir in lightDirs)
                    {
                        var light = new ASIAIRTargetStackDataModel(lightDir, _parent);
                        if (light.Files != null && light.Files.Count > 0)
                        {
                            if (light.IsMosaic)
                            {
                                _lightsMosaic.Add(light);
                            }
                            else
                            {
                                _lights.Add(light);
                            }
                        }
                    }

                    // Empty lists are collapsed to null, so later null checks mean "nothing of
                    // this kind".
                    if (_lights.Count < 1)
                    {
                        _lights = null;
                    }
                    if (_lightsMosaic.Count < 1)
                    {
                        _lightsMosaic = null;
                    }
                }
            }

            // The flags are written to the fields rather than through the setters, so construction
            // raises no notifications; each category starts selected exactly when it has content.
            _isBiasesSelected = _biases != null;
            _isDarksSelected = _darks != null;
            _isFlatsSelected = _flats != null;
            _isLightsSelected = _lights != null;
            _isLightsMosaicSelected = _lightsMosaic != null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sums files that would be copied. Example: 10 biases selected, 20 darks deselected,
        /// lights flag on, with two stacks of 30 and 40 files where the second stack is deselected,
        /// gives 10 + 30 = 40.
        /// </summary>
        public Int32 GetCountToCopy()
        {
            Int32 count = 0;
            if (_isSelected)
            {
                if (_isBiasesSelected && _biases != null)
                {
                    count += _biases.Count;
                }
                if (_isDarksSelected && _darks != null)
                {
                    count += _darks.Count;
                }
                if (_isFlatsSelected && _flats != null)
                {
                    count += _flats.Count;
                }
                // Each stack applies its own selection flag in its GetCountToCopy, on top of the
                // category flag checked here.
                if (_isLightsSelected && _lights != null)
                {
                    foreach (var light in _lights)
                    {
                        count += light.GetCountToCopy();
                    }
                }
                if (_isLightsMosaicSelected && _lightsMosaic != null)
                {
                    foreach (var light in _lightsMosaic)
                    {
                        count += light.GetCountToCopy();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Applies one SelectionModes value, through ComputeMode on each current flag, to the plan,
        /// each category and every stack. The assignments go through the setters, so each change
        /// notifies. Calibration flags are forced false when their list is null; the light flags
        /// are not guarded this way.
        /// </summary>
        public void SetSelection(SelectionModes state)
        {
            IsSelected = state.ComputeMode(_isSelected);
            IsBiasesSelected = _biases != null && state.ComputeMode(_isBiasesSelected);
            IsDarksSelected = _darks != null && state.ComputeMode(_isDarksSelected);
            IsFlatsSelected = _flats != null && state.ComputeMode(_isFlatsSelected);
            IsLightsSelected = state.ComputeMode(_isLightsSelected);
            IsLightsMosaicSelected = state.ComputeMode(_isLightsMosaicSelected);
            // Stacks are updated even when the plan or the light category ends up deselected, so
            // their own flags follow the same mode independently.
            if (_lights != null)
            {
                foreach (var light in _lights)
                {
                    light.SetSelection(state);
                }
            }
            if (_lightsMosaic != null)
            {
                foreach (var light in _lightsMosaic)
                {
                    light.SetSelection(state);
                }
            }
        }

        /// <summary>
        /// Returns null when the folder is missing, when GetAstroFiles finds nothing, or when no
        /// file survives filtering, so callers never receive an empty list.
        /// </summary>
        private List<AstroFileDataModel> ExtractFiles(String path)
        {
            if (!Directory.Exists(path))
            {
                return null;
            }

            var files = path.GetAstroFiles(MainViewModel.Instance.Settings.OnlyFits);
            if (files == null || files.Length == 0)
            {
                return null;
            }

            var items = new List<AstroFileDataModel>();
            foreach (var file in files)
            {
                var item = new AstroFileDataModel(file);
                // IsValid means the name or path gave a recognised frame type; files with any
                // other name are skipped.
                if (item.IsValid)
                {
                    // Reduces to "detection off, or file unknown to Source": Source is consulted
                    // only when DetectFileAlreadyImport is on, and is matched by the full
                    // filename.
                    if (!MainViewModel.Instance.Settings.DetectFileAlreadyImport || (MainViewModel.Instance.Settings.DetectFileAlreadyImport && !MainViewModel.Instance.Source.ExistFile(item.Filename)))
                    {
                        items.Add(item);
                    }
                }
            }

            if (items.Count <= 0)
            {
                return null;
            }

            return items;
        }

        #endregion
    }
}
