/*
 * Creates or edits a filter in a popup. Both constructors first load all filters from the data
 * source into models held in _filters. The code-based constructor picks the filter whose code
 * matches exactly and puts it in edit mode, or falls back to a new model. Validation requires a
 * code and a name. For a new filter, it also rejects a code that an existing filter already uses,
 * ignoring case. It then applies the change, returns the code under "Filter" in Values and closes
 * with true.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class QuickFilterPopupViewModel : PopupViewModel
    {
        private SourceFilterDataModel _data;

        /// <summary>
        /// This popup owns the list and every model in it, and disposes each one in OnDispose. It
        /// serves both for the lookup by code and for the duplicate check.
        /// </summary>
        private List<SourceFilterDataModel> _filters;

        #region Property Accessors

        public SourceFilterDataModel Data
        {
            get { return _data; }
        }

        #endregion

        public QuickFilterPopupViewModel()
        {
            #region Initialize properties

            LoadFilters();

            _data = new SourceFilterDataModel();

            #endregion
        }

        public QuickFilterPopupViewModel(string code)
        {
            #region Initialize properties

            LoadFilters();

            // The match here is exact and case-sensitive, while the duplicate check in validation
            // ignores case.
            _data = _filters.Where(p => p.Code == code).FirstOrDefault();
            if (_data is null)
            {
                _data = new SourceFilterDataModel();
                // The return skips Edit, so an unknown code leaves a new model, just as the
                // parameterless constructor does.
                return;
            }

            _data.Edit();

            #endregion
        }



        protected override void OnDispose()
        {
            #region Process

            if (_data != null)
            {
                _data.Dispose();
                _data = null;
            }

            if (_filters != null)
            {
                foreach (SourceFilterDataModel item in _filters)
                    item.Dispose();
                _filters.Clear();
                _filters = null;
            }

            #endregion
        }

        protected override void OnCancelCommandExecute(object parameter)
        {
            try
            {
                #region Process

                // Discard undoes any pending edit on the model before the popup closes with false.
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

                if (string.IsNullOrWhiteSpace(_data.Modify.Code))
                {
                    CoreMVVM.ShowWarning("Vous devez saisir un code pour le filtre.");
                    return;
                }
                if (string.IsNullOrWhiteSpace(_data.Modify.Name))
                {
                    CoreMVVM.ShowWarning("Vous devez saisir un nom pour le filtre.");
                    return;
                }
                // Only filters being created are checked for a duplicate code. An edited filter's
                // new code is not compared here.
                if (_data.Creation)
                {
                    foreach (SourceFilterDataModel item in _filters)
                    {
                        if (item == _data)
                            continue;
                        // Both sides are lowercased, so "Ha" and "HA" count as the same code and
                        // the new filter is rejected.
                        if (item.Code.ToLower() == _data.Modify.Code.ToLower())
                        {
                            CoreMVVM.ShowWarning("Le code filtre '" + _data.Modify.Code + "' existe déjà.");
                            return;
                        }
                    }
                }

                #endregion

                #region Process

                _data.Apply();

                #endregion

                // The code returned is read after Apply, so it is the value just saved.
                Values.Add("Filter", _data.Code);

                Close(true);
            }
            catch (Exception e)
            {
                CoreMVVM.ShowError(e, false);
            }
        }



        /// <summary>
        /// Rebuilds the list from scratch each time. Every DataFilter from FilterList is wrapped in
        /// a new SourceFilterDataModel.
        /// </summary>
        private void LoadFilters()
        {
            _filters = new List<SourceFilterDataModel>();
            foreach (DataFilter item in MainViewModel.Instance.Source.Commands.FilterList())
                _filters.Add(new SourceFilterDataModel(item));
        }
    }
}
