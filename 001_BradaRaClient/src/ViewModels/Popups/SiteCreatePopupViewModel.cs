using System;
using System.Collections.ObjectModel;

using Microsoft.Maps.MapControl.WPF;

using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.ViewModels.Popups
{
    /// <summary>
    /// Représente le modèle de vue pour la popup de création d'un lieu d'observation.
    /// </summary>
    public sealed class SiteCreatePopupViewModel : PopupViewModel
    {
        #region Champs privés...
        /// <summary>
        /// Zoom level used by the map control binding.
        /// </summary>
        private double _zoom;                   //Niveau de zoom de la carte.
        private Location _center;               //Le centre de la carte en cours de visualisation.
        /// <summary>
        /// Site being filled in by the form. It is added to the settings only on validation.
        /// </summary>
        private ObservationSiteDataModel _modify;    //Si renseigné, le site à modifier.
        #endregion

        #region Propriétés d'interfaces...
        /// <summary>
        /// Obtient ou définie le centre de la carte en cours de visualisation.
        /// </summary>
        public Location Center
        {
            get { return _center; }
            set
            {
                if (_center != value)
                {
                    _center = value;
                    OnPropertyChanged("Center");
                }
            }
        }

        /// <summary>
        /// Obtient ou définie le site à modifier.
        /// </summary>
        public ObservationSiteDataModel Modify
        {
            get { return _modify; }
            set
            {
                if (_modify != value)
                {
                    _modify = value;
                    OnPropertyChanged("Modify");
                }
            }
        }

        /// <summary>
        /// Obtient la liste des sites d'observation en cours d'édition.
        /// </summary>
        public ObservableCollection<ObservationSiteDataModel> Sites
        { get { return MainViewModel.Instance.Source.Settings.Sites; } }

        /// <summary>
        /// Obtient ou définie le niveau du zoom de la carte en cours de visualisation.
        /// </summary>
        public double Zoom
        {
            get { return _zoom; }
            set
            {
                if (_zoom != value)
                {
                    _zoom = value;
                    OnPropertyChanged("Zoom");
                }
            }
        }
        #endregion

        #region Constructeur...
        /// <summary>
        /// Constructeur de la classe <see cref="SiteCreatePopupViewModel"/>.
        /// </summary>
        public SiteCreatePopupViewModel()
        {
            // Initial map view: zoom 14 on a fixed center given as latitude and longitude in
            // degrees.
            _zoom = 14.0;
            // A blank site model is created up front so the form fields have something to bind to.
            _modify = new ObservationSiteDataModel(new BradaRa.Client.Models.ObservationSite());
            _center = new Microsoft.Maps.MapControl.WPF.Location(45.2719444, 5.85888888);
        }
        #endregion

        #region Redéfinitions...
        protected override void OnInitializeKeyStates()
        {
            _keyStates = new System.Collections.Generic.List<KeyState>();
            _keyStates.Add(new KeyState(System.Windows.Input.Key.Escape, CancelCommand));            
        }

        protected override void OnValidateCommandExecute(object parameter)
        {
            try
            {
                // Modify can be set to null through its public setter. Validation then does
                // nothing.
                if (_modify == null) 
                    return;

                //Contrôle de saisie.
                if (string.IsNullOrWhiteSpace(_modify.Name))
                {
                    CoreMVVM.ShowWarning("Vous devez saisir un nom pour le site.");
                    return;
                }
                // Bounds are inclusive: 90 and -90 pass, 90.5 is rejected. An empty latitude
                // passes here and is checked together with longitude below.
                if (_modify.Latitude.HasValue && (_modify.Latitude < -90 || _modify.Latitude > 90))
                {
                    CoreMVVM.ShowWarning("La valeur de latitude n'est pas correcte.");
                    return;
                }
                if (_modify.Longitude.HasValue && (_modify.Longitude < -180 || _modify.Longitude > 180))
                {
                    CoreMVVM.ShowWarning("La valeur de longitude n'est pas correcte.");
                    return;
                }

                // Rejects exactly one coordinate being filled. Both empty is accepted, a site
                // without position. && binds tighter than ||.
                if (!_modify.Latitude.HasValue && _modify.Longitude.HasValue || _modify.Latitude.HasValue && !_modify.Longitude.HasValue)
                {
                    CoreMVVM.ShowWarning("Les valeurs de latitude et longitude doivent être renseignées ensemble et être correcte.");
                    return;
                }

                // The site is added to the shared settings collection (the same instance Sites
                // returns) before saving.
                this.Sites.Add(_modify);
#pragma warning disable CS4014
                // Save returns a task that is not awaited. The popup closes without waiting, and a
                // failure inside the save does not reach the catch below.
                MainViewModel.Instance.Source.Settings.Save();
#pragma warning restore CS4014

                //On ferme la popup.
                Close(true);
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex); }
        }
        #endregion
    }
}
