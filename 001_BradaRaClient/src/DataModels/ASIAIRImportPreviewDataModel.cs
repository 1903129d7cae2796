/*
 * Builds a preview import entry from a directory whose immediate subfolders each become a target
 * stack; there are no calibration categories and no mosaic split. Stacks without kept files are
 * dropped, and the list is null when none remain. The entry starts selected only if at least one
 * stack exists. Selection changes notify the parent import model, while counting and SetSelection
 * delegate to the stacks.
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
    public sealed class ASIAIRImportPreviewDataModel : BaseDataModel<String>
    {
        #region Members

        private Boolean _isSelected;
        private readonly List<ASIAIRTargetStackDataModel> _lights;
        private ASIAIRImportDataModel _parent;

        #endregion

        #region Properties

        /// <summary>
        /// True only when the entry is selected and at least one stack is selected; a null stack
        /// list gives false.
        /// </summary>
        public Boolean HaveSelection
        {
            get
            {
                if (!_isSelected)
                {
                    return false;
                }
                Boolean selected = false;
                if (_lights != null)
                {
                    foreach (var light in _lights)
                    {
                        selected |= light.IsSelected;
                    }
                }
                return selected;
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
                    OnPropertyChanged("HaveSelection");
                    _parent.RaisePropertyChanged("HaveSelection");
                }
            }
        }

        public List<ASIAIRTargetStackDataModel> Lights => _lights;

        #endregion

        #region Constructors

        public ASIAIRImportPreviewDataModel(String data, ASIAIRImportDataModel parent)
            : base(data)
        {
            _isSelected = true;
            _parent = parent;

            // A missing directory leaves lightDirs null, so no stack is built and _lights stays
            // null.
            String[] lightDirs = null;
            if (Directory.Exists(data))
            {
                lightDirs = Directory.GetDirectories(data);
            }
            if (lightDirs != null && lightDirs.Length > 0)
            {
                _lights = new List<ASIAIRTargetStackDataModel>();
                foreach (var lightDir in lightDirs)
                {
                    var light = new ASIAIRTargetStackDataModel(lightDir, _parent);
                    if (light.Files != null && light.Files.Count > 0)
                    {
                        _lights.Add(light);
                    }
                }

                // Collapsed to null so that null alone means "no stacks".
                if (_lights.Count < 1)
                {
                    _lights = null;
                }
            }

            // Overwrites the earlier true directly on the field, so no notification is raised; an
            // entry with no stacks starts deselected.
            _isSelected = _lights != null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Example: stacks of 12 and 8 files with the second deselected gives 12; an unselected
        /// entry gives 0.
        /// </summary>
        public Int32 GetCountToCopy()
        {
            Int32 count = 0;
            if (_isSelected && _lights != null)
            {
                foreach (var light in _lights)
                {
                    count += light.GetCountToCopy();
                }
            }
            return count;
        }

        /// <summary>
        /// IsSelected goes through its setter and notifies; each stack then applies the same mode
        /// to its own flag.
        /// </summary>
        public void SetSelection(SelectionModes state)
        {
            IsSelected = state.ComputeMode(_isSelected);
            if (_lights != null)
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
