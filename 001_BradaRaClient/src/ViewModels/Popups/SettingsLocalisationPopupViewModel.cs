using BradaRa.Client.ViewModels.Core;
using Microsoft.Maps.MapControl.WPF;
using System;

namespace BradaRa.Client.ViewModels.Popups
{
    #region Class

    /// <summary>
    /// Classe representant la vue SettingsLocalisationPopup.
    /// </summary>
    public sealed class SettingsLocalisationPopupViewModel : Core.PopupViewModel
    {
        #region Fields

        /// <summary>
        /// Both coordinates are nullable; null means no position. A marker is shown only when both
        /// are set and within range.
        /// </summary>
        private double? _latitude;
        private double? _longitude;
        private double _zoom;
        private Location? _center;
        private Location? _position;
        private StartupPopupViewModel _startup;

        #endregion

        #region Properties

        /// <summary>
        /// Permet de definir la localisation du centre de la carte.
        /// </summary>
        public Location? Center
        {
            get => _center;
            set
            {
                if (_center != value)
                {
                    _center = value;
                    OnPropertyChanged(nameof(Center));
                }
            }
        }

        /// <summary>
        /// Permet de definir la latitude.
        /// </summary>
        public double? Latitude
        {
            get => _latitude;
            set
            {
                // There is no equality check here, so every assignment raises the notification and
                // recomputes Position, even when the value is unchanged.
                _latitude = value;
                OnPropertyChanged(nameof(Latitude));
                RefreshCoordinates();
            }
        }

        /// <summary>
        /// Permet de definir la longitude.
        /// </summary>
        public double? Longitude
        {
            get => _longitude;
            set
            {
                _longitude = value;
                OnPropertyChanged(nameof(Longitude));
                RefreshCoordinates();
            }
        }

        /// <summary>
        /// Permet de definir la localisation sur la carte.
        /// </summary>
        public Location? Position
        {
            get => _position;
            set
            {
                if (_position != value)
                {
                    _position = value;
                    OnPropertyChanged(nameof(Position));
                }
            }
        }

        /// <summary>
        /// Permet de definir le zoom de la carte.
        /// </summary>
        public double Zoom
        {
            get => _zoom;
            set
            {
                if (_zoom != value)
                {
                    _zoom = value;
                    OnPropertyChanged(nameof(Zoom));
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructeur pour le demarrage de l'application.
        /// </summary>
        public SettingsLocalisationPopupViewModel()
        {
            // Recuperation de la localisation de l'observatoire
            _latitude = MainViewModel.Instance.Settings.PositionLatitude;
            // Fields are written directly, so no change notification is raised before the view
            // binds.
            _longitude = MainViewModel.Instance.Settings.PositionLongitude;
            // Both constructors start at the same zoom of 14.
            _zoom = 14;

            if (_latitude != null && _longitude != null)
            {
                // Center is set only once, in the constructors. Editing Latitude or Longitude
                // later moves Position (the marker) but does not recentre the map.
                _center = new Location((double)_latitude, (double)_longitude);
            }
            else
            {
                // Depart sur une position par defaut --> Latitude = 45,2719444, Longitude = 5,85888888
                _center = new Location(45.2719444, 5.85888888);
            }

            // Position is computed from the loaded values so the marker shows on opening. A saved
            // value that is out of range or unpaired leaves the marker hidden.
            RefreshCoordinates();
        }

        /// <summary>
        /// Constructeur pour le demarrage de l'application.
        /// </summary>
        /// <param name="startup">StartupViewModel.</param>
        public SettingsLocalisationPopupViewModel(StartupPopupViewModel startup)
        {
            // Recuperation de la vue de demarrage
            _startup = startup;

            // Recuperation de la localisation saisie au demarrage
            _latitude = _startup.Latitude;
            // In this constructor the coordinates come from the startup wizard. Because _startup
            // is kept, validation writes back to the wizard instead of the settings.
            _longitude = _startup.Longitude;
            _zoom = 14;

            if (_latitude != null && _longitude != null)
            {
                _center = new Location((double)_latitude, (double)_longitude);
            }
            else
            {
                // Depart sur une position par defaut --> Latitude = 45,2719444, Longitude = 5,85888888
                _center = new Location(45.2719444, 5.85888888);
            }

            RefreshCoordinates();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Permet de deinitialiser le ViewModel.
        /// </summary>
        protected override void OnDispose()
        {
            // Efface la reference de la vue de demarrage
            _startup = null;
        }

        /// <summary>
        /// Permet d'initialiser les raccourcis clavier.
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            _keyStates = new System.Collections.Generic.List<Core.KeyState>
            {
                new Core.KeyState(System.Windows.Input.Key.Escape, CancelCommand),
                new Core.KeyState(System.Windows.Input.Key.Enter, ValidateCommand)
            };
        }

        /// <summary>
        /// Demande d'execution de la commande Validate.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        protected override void OnValidateCommandExecute(object parameter)
        {
            // Bounds are inclusive, so -90, 90, -180 and 180 are accepted. Range checks run before
            // the pairing check, so an out-of-range value is reported even when the other
            // coordinate is null. Both null passes and clears the stored position.
            try
            {
                // Validation des valeurs positions
                if (_latitude != null && ((double)_latitude < -90 || (double)_latitude > 90))
                {
                    CoreMVVM.ShowWarning("La valeur de latitude n'est pas correcte.");

                    return;
                }

                if (_longitude != null && ((double)_longitude < -180 || (double)_longitude > 180))
                {
                    CoreMVVM.ShowWarning("La valeur de longitude n'est pas correcte.");

                    return;
                }

                // Latitude obligatoire si longitude renseignée
                if (_latitude == null && _longitude != null || _latitude != null && _longitude == null)
                {
                    CoreMVVM.ShowWarning("Les valeurs de latitude et longitude doivent être renseignées ensemble et être correcte.");

                    return;
                }

                // When opened from the wizard, the settings are not touched here. The wizard
                // writes them only when it is validated itself.
                if (_startup != null)
                {
                    // Enregistrement des valeurs sur la vue de demarrage
                    _startup.Latitude = Latitude;
                    _startup.Longitude = Longitude;
                }
                else
                {
                    // Enregistrement des valeurs
                    MainViewModel.Instance.Settings.PositionLatitude = _latitude;
                    MainViewModel.Instance.Settings.PositionLongitude = _longitude;
                }

                // The popup closes only after every check has passed. A warning returns early and
                // leaves it open.
                Close(true);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet de mettre a jour les coordonnés sur la carte.
        /// </summary>
        private void RefreshCoordinates()
        {
            // This applies the same three rules as OnValidateCommandExecute, but without messages:
            // any failure only hides the marker. Keep both in step.
            bool invalid = false;

            if (_latitude != null && ((double)_latitude < -90 || (double)_latitude > 90))
            {
                invalid = true;
            }

            if (_longitude != null && ((double)_longitude < -180 || (double)_longitude > 180))
            {
                invalid = true;
            }

            if (_latitude == null && _longitude != null || _latitude != null && _longitude == null)
            {
                invalid = true;
            }

            if (invalid)
            {
                Position = null;
            }
            else
            {
                // Both null is valid but has no point to show, so the marker is cleared as well.
                if (_latitude != null && _longitude != null)
                {
                    Position = new Location((double)_latitude, (double)_longitude);
                }
                else
                {
                    Position = null;
                }
            }
        }

        #endregion
    }

    #endregion
}
