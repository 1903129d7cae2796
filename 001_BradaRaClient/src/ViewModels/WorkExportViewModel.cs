using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
    public sealed class WorkExportViewModel : BaseViewModel
    {
        #region Fields

        private FilterDataModel _filter;
        private SourceNightDataModel _night;
        private RelayCommand _backCommand;

        #endregion

        #region Properties

        public ICommand BackCommand => _backCommand;

        public SourceNightDataModel Night => _night;

        #endregion

        #region Constructors

        public WorkExportViewModel(SourceNightDataModel night, FilterDataModel filter)
        {
            _night = night;
            _filter = filter;
        }

        #endregion

        #region Methods

        protected override void OnInitializeCommand()
        {
            _backCommand = new RelayCommand(OnBackCommandExecute);
        }

        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(Key.Escape, _backCommand));
        }

        private void OnBackCommandExecute(object parameter)
        {
            try
            {
                if (_filter != null)
                {
                    _filter.NotDisposable = true;
                }
                MainViewModel.Instance.Content = new NightsViewModel(_filter);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion
    }
}
