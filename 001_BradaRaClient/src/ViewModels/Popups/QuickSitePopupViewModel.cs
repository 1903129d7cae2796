/*
 * Creates or edits one observing site in a popup that shows a map. The parameterless constructor
 * builds a new site model with a default position, and this popup disposes that model with itself.
 * The other constructor edits a caller's model in place and leaves disposal to the caller.
 * Validate checks the name, latitude and longitude before applying the changes and returns the
 * site ID through Values under "Site". Cancel discards the pending changes.
 */
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.Core;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class QuickSitePopupViewModel : PopupViewModel
    {
        #region Fields

        private double _zoom;
        /// <summary>
        /// True only when this popup created _data itself; OnDispose disposes the model only in
        /// that case.
        /// </summary>
        private bool _toRelease;
        private Location _center;
        private SourceSiteDataModel _data;

        #endregion

        #region Properties

        public Location Center
        {
            get => _center;
            set
            {
                if (_center != value)
                {
                    _center = value;
                    OnPropertyChanged("Center");
                }
            }
        }

        public SourceSiteDataModel Data
        {
            get => _data;
        }

        public double Zoom
        {
            get => _zoom;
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

        #region Constructors

        public QuickSitePopupViewModel()
        {
            _toRelease = true;
            _zoom = 12;
            // The map centre and the new site's pending position start at the same coordinates, so
            // the map opens on the site's default location.
            _center = new Location(45.2719444, 5.85888888);
            _data = new SourceSiteDataModel();
            _data.Modify.Latitude = 45.2719444;
            _data.Modify.Longitude = 5.85888888;
        }

        public QuickSitePopupViewModel(SourceSiteDataModel data)
        {
            _toRelease = false;
            _zoom = 12;
            // The map centre is taken from the model's coordinates before Edit is called.
            _center = new Location(data.Latitude, data.Longitude);
            _data = data;
            _data.Edit();
        }

        #endregion

        #region Overrides

        protected override void OnCancelCommandExecute(object parameter)
        {
            try
            {
                _data.Discard();
                Close(false);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        protected override void OnDispose()
        {
            if (_data != null && _toRelease)
            {
                _data.Dispose();
            }
            _data = null;
        }

        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(System.Windows.Input.Key.Escape, CancelCommand));
        }

        protected override void OnValidateCommandExecute(object parameter)
        {
            // The checks run in order, and the first failure shows a warning and returns without
            // closing. For example, a valid name with latitude 95 shows the latitude warning. The
            // bounds are inclusive, so exactly -90, 90, -180 and 180 pass.
            try
            {
                //--------------------
                // check entries
                //--------------------
                if (string.IsNullOrWhiteSpace(_data.Modify.Name))
                {
                    CoreMVVM.ShowWarning("Vous devez saisir un nom pour le site.");
                    return;
                }
                else
                if (_data.Modify.Latitude < -90 || _data.Modify.Latitude > 90)
                {
                    CoreMVVM.ShowWarning("La valeur de latitude n'est pas correcte.");
                    return;
                }
                else
                if (_data.Modify.Longitude < -180 || _data.Modify.Longitude > 180)
                {
                    CoreMVVM.ShowWarning("La valeur de longitude n'est pas correcte.");
                    return;
                }

                //--------------------
                // validate
                //--------------------
                _data.Apply();

                // Read after Apply; QuickNightPopupViewModel unboxes this value as a long when the
                // popup closes.
                Values.Add("Site", _data.ID);
                Close(true);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion
    }
}
