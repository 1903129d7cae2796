/*
 * Builds the importable contents of a Live folder, which holds only light frames: each subfolder
 * of its Light folder becomes a target stack, and stacks without files are dropped. The folder
 * starts selected only when at least one stack survives. Because the owning import model discards
 * children that have no selection, a Live folder with nothing to import is dropped. Selection
 * changes notify both this model and its parent, and SetSelection and GetCountToCopy cascade into
 * every stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class ASIAIRImportLiveDataModel : BaseDataModel<string>
    {
        #region Fields

        private bool _isSelected;

        private ASIAIRImportDataModel _parent;

        private readonly List<ASIAIRTargetStackDataModel> _lights;

        #endregion

        #region Properties

        /// <summary>
        /// True when the folder is selected and the Aggregate with | finds at least one selected
        /// stack; a null list gives false.
        /// </summary>
        public bool HaveSelection => _isSelected &&
                                      (
                                        _lights is not null &&
                                        _lights.Aggregate(false, (flag, x) => flag | x.IsSelected)
                                      );

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    OnPropertyChanged(nameof(HaveSelection));
                    _parent.RaisePropertyChanged(nameof(HaveSelection));
                }
            }
        }

        public List<ASIAIRTargetStackDataModel> Lights => _lights;

        #endregion

        #region Constructors

        /// <summary>
        /// The first assignment of _isSelected is overwritten at the end, once the stacks are
        /// known.
        /// </summary>
        public ASIAIRImportLiveDataModel(string data, ASIAIRImportDataModel parent) : base(data)
        {
            _isSelected = true;
            _parent = parent;

            var lightsPath = Path.Combine(_data, "Light");
            var directories = default(string[]);
            if (Directory.Exists(lightsPath))
            {
                directories = Directory.GetDirectories(lightsPath);
            }

            if (directories is not null &&
                directories.Length > 0)
            {
                _lights = new();
                foreach (var directory in directories)
                {
                    var stack = new ASIAIRTargetStackDataModel(directory, _parent);
                    if (stack.Files is not null &&
                        stack.Files.Count > 0)
                    {
                        _lights.Add(stack);
                    }
                }
                // An empty list is turned back into null so that HaveSelection and the parent's
                // check see no lights.
                if (_lights.Count < 1)
                {
                    _lights = null;
                }
            }
            _isSelected = _lights is not null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds each stack's own count when the folder is selected; for example, stacks reporting
        /// 12 and 7 give 19, and a deselected folder gives 0.
        /// </summary>
        public int GetCountToCopy()
        {
            var count = 0;
            if (_isSelected &&
                _lights is not null)
            {
                foreach (var light in _lights)
                {
                    count += light.GetCountToCopy();
                }
            }
            return count;
        }

        /// <summary>
        /// The folder flag goes through its setter so the parent is notified, and then the same
        /// mode is applied to every stack.
        /// </summary>
        public void SetSelection(SelectionModes state)
        {
            IsSelected = state.ComputeMode(_isSelected);
            if (_lights is not null)
            {
                foreach (var light in _lights)
                {
                    light.SetSelection(state);
                }
            }
        }

        #endregion
    }
}
