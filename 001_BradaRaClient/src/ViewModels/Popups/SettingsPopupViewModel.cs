/*
 * Edits the shared settings object directly and applies the media choices when the popup is
 * validated. Settings returns MainViewModel.Instance.Settings, so bindings write straight into it,
 * and the constructor calls PrepareForDiff on it before any edit. Validating resets the version of
 * each disabled media set to "0" and deletes its folder under RootPath\Datas. It then calls
 * Startup if Restart or Refresh is set and closes the popup. Escape is bound to ValidateCommand,
 * so it applies changes rather than discarding them.
 */
using BradaRa.Common;
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.IO;

namespace BradaRa.Client.ViewModels.Popups
{
    /// <summary>
    /// The class of the settings popup view model
    /// </summary>
    public sealed class SettingsPopupViewModel : PopupViewModel
    {
        #region Attributes

        private RelayCommand _quitCommand;
        private RelayCommand _positionCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Allows you to set the position
        /// </summary>
        public ICommand PositionCommand => _positionCommand;

        /// <summary>
        /// Gets the settings
        /// </summary>
        public AppSettingsDataModel Settings => MainViewModel.Instance.Settings;

        /// <summary>
        /// Allows you to quit application
        /// </summary>
        public ICommand QuitCommand => _quitCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        public SettingsPopupViewModel()
        {
            // Mémorisation état medias
            MainViewModel.Instance.Settings.PrepareForDiff();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when you need to initialize commands
        /// </summary>
        protected override void OnInitializeCommand()
        {
            _positionCommand = new RelayCommand(OnPositionCommandExecute);
            _quitCommand = new RelayCommand(OnQuitCommandExecute);
        }

        /// <summary>
        /// Called when keys to enable on View must be initialized
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            // Escape runs validation, including any folder deletion it triggers.
            _keyStates.Add(new KeyState(Key.Escape, ValidateCommand));
        }

        /// <summary>
        /// Called when the validate command is executed
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        protected override void OnValidateCommandExecute(object parameter)
        {
            try
            {
                // Media folders live under RootPath\Datas; the same base path is used for every
                // media set below.
                string path = Path.Combine(MasterViewModel.RootPath, "Datas");
                if (!Settings.MediaCaldwell)
                {
                    // The version is reset to "0" whether or not the folder exists; the folder is
                    // then deleted with all its contents.
                    MainViewModel.Instance.Versions.MediaCaldwell = "0";
                    if(Directory.Exists(Path.Combine(path, Constants.MEDIAS_DIR_CALDWELL)))
                    {
                        Directory.Delete(Path.Combine(path, Constants.MEDIAS_DIR_CALDWELL), true);
                    }
                }
                if (!Settings.MediaIC)
                {
                    MainViewModel.Instance.Versions.MediaIC = "0";
                    if (Directory.Exists(Path.Combine(path, Constants.MEDIAS_DIR_IC)))
                    {
                        Directory.Delete(Path.Combine(path, Constants.MEDIAS_DIR_IC), true);
                    }
                }
                if (!Settings.MediaNGC)
                {
                    MainViewModel.Instance.Versions.MediaNGC = "0";
                    if (Directory.Exists(Path.Combine(path, Constants.MEDIAS_DIR_NGC)))
                    {
                        Directory.Delete(Path.Combine(path, Constants.MEDIAS_DIR_NGC), true);
                    }
                }
                if (!Settings.MediaSH2)
                {
                    MainViewModel.Instance.Versions.MediaSH2 = "0";
                    if (Directory.Exists(Path.Combine(path, Constants.MEDIAS_DIR_SH2)))
                    {
                        Directory.Delete(Path.Combine(path, Constants.MEDIAS_DIR_SH2), true);
                    }
                }
                // Restart and Refresh lead to the same call, and the else-if ensures Startup runs
                // at most once.
                if (Settings.Restart)
                {
                    MainViewModel.Instance.Startup();
                }
                else if (Settings.Refresh)
                {
                    MainViewModel.Instance.Startup();
                }
                // Close is reached only if every step above succeeded; an exception leaves the
                // popup open and shows the error.
                Close(true);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #region RelayCommands

        private void OnPositionCommandExecute(object parameter)
        {
            try
            {
                // Opens SettingsLocalisationPopupViewModel through MainViewModel's PopupOpen.
                MainViewModel.Instance.PopupOpen<SettingsLocalisationPopupViewModel>();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Called when the quit command executes
        /// </summary>
        /// <param name="parameter">Parameter of the command</param>
        private void OnQuitCommandExecute(object parameter)
        {
            try
            {
                CoreMVVM.Quit();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion

        #endregion
    }
}
