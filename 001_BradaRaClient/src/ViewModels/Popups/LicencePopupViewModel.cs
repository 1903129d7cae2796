/*
 * Collects an email and a licence key and has the licence manager validate them. Enter runs
 * validation, while Escape or the cancel command quits the whole application. Validation stops at
 * the first problem and writes a French message to Message. On success it invokes the startup
 * assistant and then closes the popup with true.
 */
using BradaRa.Client.ViewModels.Core;
using System;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class LicencePopupViewModel : PopupViewModel
    {
        #region Fields

        private string _key;
        private string _email;
        private string _message;

        #endregion Fields

        #region Properties

        public string Email
        {
            get { return _email; }
            set
            {
                if (_email != value)
                {
                    _email = value;
                    OnPropertyChanged("Email");
                }
            }
        }

        public string Key
        {
            get { return _key; }
            set
            {
                if (_key != value)
                {
                    _key = value;
                    OnPropertyChanged("Key");
                }
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        #endregion Properties

        #region Constructors

        public LicencePopupViewModel()
        {

        }

        #endregion Constructors

        #region Commands

        /// <summary>
        /// Cancelling quits the application rather than just closing this popup.
        /// </summary>
        protected override void OnCancelCommandExecute(object parameter)
        {
            try
            {
                CoreMVVM.Quit();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Builds a new list, so any inherited key bindings are replaced by exactly these two.
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            _keyStates = [];
            _keyStates.Add(new KeyState(System.Windows.Input.Key.Escape, CancelCommand));
            _keyStates.Add(new KeyState(System.Windows.Input.Key.Enter, ValidateCommand));
        }

        /// <summary>
        /// Checks the email before the key, so only the first missing field is reported. SetLicence
        /// decides validity; when it refuses, both the inline message and an information dialog are
        /// shown and the popup stays open.
        /// </summary>
        protected override void OnValidateCommandExecute(object parameter)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_email))
                {
                    Message = "Vous devez renseigner le champs email";
                    return;
                }

                if (string.IsNullOrWhiteSpace(_key))
                {
                    Message = "Vous devez renseigner le champs clé";
                    return;
                }

                if (!MainViewModel.Instance.LicenceManager.SetLicence(_email, _key))
                {
                    Message = "Licence non valide ou manquante.";
                    CoreMVVM.ShowInformation("Cette licence n'est pas valide, vérifiez que :\r\n\r\n1. Vous avez bien mis à jour l'application.\r\n2. Vous avez bien saisi votre licence comme envoyée par mail (sensible à la casse et aux espaces).\r\n\r\nSinon, veuillez la vérifier ou contacter l'administrateur en envoyant les logs.");
                    return;
                }

                // Invoked before Close, so the assistant starts while this popup is still open.
                MainViewModel.Instance.StartupAssistant();

                Close(true);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion Commands
    }
}
