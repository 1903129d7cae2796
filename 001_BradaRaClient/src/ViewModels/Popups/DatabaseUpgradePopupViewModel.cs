/*
 * Drives the popup shown while the data source upgrades itself. When the view loads, it swaps in a
 * longer message if the working directory must be converted. It then starts a background thread
 * that runs the source update, reruns the main view model's startup initialization through the UI
 * dispatcher, and closes the popup with a positive result. A failure at any of these steps shows
 * the error and quits the application.
 */
using System;
using System.Threading;
using System.Windows;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class DatabaseUpgradePopupViewModel : PopupViewModel
    {
        #region Fields

        private string _title;
        private string _message;        
        #endregion

        #region Properties

        public string Message
        {
            get
            {
                return _message;
            }
            private set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged(nameof(Message));
                }
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            private set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        #endregion

        #region Constructor

        public DatabaseUpgradePopupViewModel()
        {
            _title = "MISE A NIVEAU DE L'APPLICATION";
            _message = "L'application met à jour ses données internes, veuillez patientez et ne pas fermer l'application.";
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Only failures in preparing or starting the thread reach this catch; exceptions from the
        /// update itself happen on the worker and are handled in StartUpdate.
        /// </summary>
        protected override async void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                if (MainViewModel.Instance.Source.IsToConvert)
                {
                    Message = "Une mise à niveau de votre répertoire de travail doit être opéré. Cela va prendre quelques minutes, merci de ne pas fermer l'application.";
                }

                Thread thread = new Thread(StartUpdate);
                // As a background thread, the worker does not keep the process alive if the
                // application exits during the update.
                thread.IsBackground = true;
                thread.Priority = ThreadPriority.Normal;
                thread.Start();
            }
            catch (Exception ex)
            {
                await CoreMVVM.ShowErrorAsync(ex, false);
                CoreMVVM.Quit();
            }
        }

        #endregion

        #region Methods

        private async void StartUpdate()
        {
            try
            {
                MainViewModel.Instance.Source.Update();

                // Startup initialization runs through the UI dispatcher, and only after Update has
                // returned without throwing.
                CoreMVVM.SafeUIDispatch(() =>
                {
                    MainViewModel.Instance.StartupInitialize();
                });
                Close(true);
            }
            catch (Exception ex)
            {
                await CoreMVVM.ShowErrorAsync(ex, false);
                CoreMVVM.Quit();
            }
        }

        #endregion

    }
}
