using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
    public sealed class ImportViewModel : BaseViewModel
    {
        #region Fields

        private RelayCommand _backCommand;

        #endregion

        #region Properties

        public ICommand BackCommand => _backCommand;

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
                MainViewModel.Instance.Content = new HomeViewModel();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion
    }
}
