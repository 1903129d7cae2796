/*
 * Represents one folder of light frames. It takes its display name, and an optional mosaic index,
 * from the folder name, and loads that folder's acceptable astro files. Files are kept when they
 * parse to a known type and, if detection of already imported files is on, are not yet known to
 * Source. Selection changes and construction both notify the parent import model's HaveSelection.
 * Plan and preview entries sort stacks by IsMosaic and sum their GetCountToCopy.
 */
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;

namespace BradaRa.Client.DataModels
{
    public sealed class ASIAIRTargetStackDataModel : BaseDataModel<String>
    {
        #region Members

        /// <summary>
        /// Null when GetAstroFiles found nothing; it can also be an empty list when every file was
        /// filtered out, which is why containers check both.
        /// </summary>
        private readonly List<AstroFileDataModel> _files;
        private Boolean _isMosaic;
        private Boolean _isSelected;
        private String _name;
        private String _mosaicIndex;
        private ASIAIRImportDataModel _parent;

        #endregion

        #region Properties

        public List<AstroFileDataModel> Files => _files;

        public Boolean IsMosaic
        {
            get => _isMosaic;
            set
            {
                if (_isMosaic != value)
                {
                    _isMosaic = value;
                    OnPropertyChanged("IsMosaic");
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
                    _parent.RaisePropertyChanged("HaveSelection");
                }
            }
        }

        public String MosaicIndex
        {
            get => _mosaicIndex;
            set
            {
                if (_mosaicIndex != value)
                {
                    _mosaicIndex = value;
                    OnPropertyChanged("MosaicIndex");
                }
            }
        }

        public String Name => _name;

        /// <summary>
        /// Example: name "M31" with index "2" gives "M31 2"; for a non-mosaic stack the null index
        /// concatenates as empty, leaving a trailing space.
        /// </summary>
        public String NameMosaic => _name + " " + _mosaicIndex;

        #endregion

        #region Constructors

        public ASIAIRTargetStackDataModel(String data, ASIAIRImportDataModel parent)
            : base(data)
        {
            _parent = parent;
            _isSelected = true;
            // Takes the text after the last backslash, for example "M31_2" from a path ending in
            // "\M31_2". An underscore after the first character splits it into name "M31" and
            // index "2" and marks it as a mosaic. Only the first two segments are kept, and a
            // leading underscore does not count.
            _name = _data.Substring(_data.LastIndexOf('\\') + 1);
            if (_name.IndexOf('_') > 0)
            {
                var splits = _name.Split('_');
                _name = splits[0];
                _mosaicIndex = splits[1];
                _isMosaic = true;
            }

            // Uses the same OnlyFits setting and already-imported check as the plan's
            // ExtractFiles, but keeps an empty list instead of returning null.
            var files = data.GetAstroFiles(MainViewModel.Instance.Settings.OnlyFits);
            if (files != null && files.Length > 0)
            {
                _files = new List<AstroFileDataModel>();
                foreach (var file in files)
                {
                    var item = new AstroFileDataModel(file);
                    if (item.IsValid)
                    {
                        if (!MainViewModel.Instance.Settings.DetectFileAlreadyImport || (MainViewModel.Instance.Settings.DetectFileAlreadyImport && !MainViewModel.Instance.Source.ExistFile(item.Filename)))
                        {
                            _files.Add(item);
                        }
                    }
                }
            }

            // Raised at the end of construction so the parent refreshes its selection summary as
            // stacks appear.
            _parent.RaisePropertyChanged("HaveSelection");
        }

        #endregion

        #region Methods

        /// <summary>
        /// All or nothing: a selected stack counts every kept file, and a deselected one counts 0.
        /// </summary>
        public Int32 GetCountToCopy()
        {
            Int32 count = 0;
            if (_isSelected)
            {
                count += _files.Count;
            }
            return count;
        }

        public void SetSelection(SelectionModes state)
        {
            IsSelected = state.ComputeMode(_isSelected);
        }

        #endregion
    }
}
