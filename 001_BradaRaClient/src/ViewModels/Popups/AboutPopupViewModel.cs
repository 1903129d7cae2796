/*
 * Exposes the database and updater version strings held by the shared main view model, and maps
 * the Escape key to the validate command inherited from the popup base.
 */
using System.Windows.Input;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class AboutPopupViewModel : PopupViewModel
    {

        #region Properties

        public string VersionBDD
        {
            get
            {
                return MainViewModel.Instance.Versions.Database;
            }
        }
        
        public string VersionUpdater
        {
            get
            {
                // An updater version of "0" is shown as the French label for "not installed"; any
                // other value, null included, is returned unchanged.
                if (MainViewModel.Instance.Versions.Updater != "0")
                    return MainViewModel.Instance.Versions.Updater;
                else
                    return "Non installé";
            }
        }

        #endregion

        #region Constructor

        public AboutPopupViewModel()
        {
        }
        #endregion

        #region Overrides

        protected override void OnInitializeKeyStates()
        {
            _keyStates = new System.Collections.Generic.List<KeyState>();
            _keyStates.Add(new KeyState(Key.Escape, ValidateCommand));
        }
        #endregion

    }
}
