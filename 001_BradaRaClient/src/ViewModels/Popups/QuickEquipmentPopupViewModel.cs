/*
 * Creates or edits one equipment record in a popup. The parameterless constructor makes a new
 * model that this popup owns and disposes. The other constructor puts a caller's model into edit
 * mode and leaves its disposal to the caller. Validation needs a non-blank name, then applies the
 * edit, returns the equipment ID under "Equipment" in Values and closes with true. Cancel discards
 * the edit and closes with false.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class QuickEquipmentPopupViewModel : PopupViewModel
    {
        /// <summary>
        /// True only when this popup created the model itself. OnDispose relies on it so that a
        /// caller's model is not disposed.
        /// </summary>
        private bool _toRelease;

        private SourceEquipmentDataModel _data;

        #region Property Accessors

        public SourceEquipmentDataModel Data
        {
            get { return _data; }
        }

        #endregion

        public QuickEquipmentPopupViewModel()
        {
            #region Initialize properties

            _data = new SourceEquipmentDataModel();
            _toRelease = true;

            #endregion
        }

        public QuickEquipmentPopupViewModel(SourceEquipmentDataModel data)
        {
            #region Initialize properties

            _data = data;
            _toRelease = false;

            // Edit is called only for an existing model, so that Apply on validate or Discard on
            // cancel has a pending edit to act on.
            _data.Edit();

            #endregion
        }



        protected override void OnDispose()
        {
            #region Process

            if (_data != null && _toRelease)
                _data.Dispose();
            _data = null;

            #endregion
        }

        protected override void OnCancelCommandExecute(object parameter)
        {
            try
            {
                #region Process

                _data.Discard();

                #endregion

                Close(false);
            }
            catch (Exception e)
            {
                CoreMVVM.ShowError(e, false);
            }
        }

        protected override void OnInitializeKeyStates()
        {
            // Escape maps to cancel and Enter to validate, as with the buttons.
            _keyStates = new List<KeyState>
            {
                new KeyState(Key.Escape, CancelCommand),
                new KeyState(Key.Enter, ValidateCommand)
            };
        }

        protected override void OnValidateCommandExecute(object parameter)
        {
            try
            {
                #region Validate

                // The name is checked on the pending copy in Modify, because it is not applied
                // until Apply below.
                if (string.IsNullOrWhiteSpace(_data.Modify.Name))
                {
                    CoreMVVM.ShowWarning("Vous devez saisir un nom pour l'équipement.");
                    return;
                }

                #endregion

                #region Process

                _data.Apply();

                #endregion

                Values.Add("Equipment", _data.ID);

                Close(true);
            }
            catch (Exception e)
            {
                CoreMVVM.ShowError(e, false);
            }
        }
    }
}
