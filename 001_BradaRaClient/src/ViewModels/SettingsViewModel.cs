using BradaRa.Client.ViewModels.ControlModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.Models.DataStructures;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
	/// <summary>
	/// ViewModel de la page paramètre.
	/// </summary>
	public sealed class SettingsViewModel : BaseViewModel
	{
		/// <summary>
		/// Message d'erreur sur la position du lieu.
		/// </summary>
		private string _localisationError;

		/// <summary>
		/// Niveau de zoom de la map
		/// </summary>
		private double _zoom;

		/// <summary>
		/// Latitude.
		/// </summary>
		private double? _latitude;

		/// <summary>
		/// Longitude.
		/// </summary>
		private double? _longitude;

		/// <summary>
		/// Localisation du centre de la map.
		/// </summary>
		private Location _center;

		/// <summary>
		/// Localisation de la position sur la map.
		/// </summary>
		private Location _position;

		/// <summary>
		/// Model de control des pages de collection.
		/// </summary>
		private SettingPagesControlModel _collectionPages;

		/// <summary>
		/// Model de control des pages de galerie.
		/// </summary>
		private SettingPagesControlModel _galleryPages;

		/// <summary>
		/// Model de control des pages de nuit.
		/// </summary>
		private SettingPagesControlModel _nightPages;

		/// <summary>
		/// Liste des applications pour les exports au travail.
		/// </summary>
		private readonly List<WorkAppList> _workApps;
		
		/// <summary>
		/// Command : Retour
		/// </summary>
		private RelayCommand _backCommand;

		/// <summary>
		/// Command : Retour
		/// </summary>
		public ICommand BackCommand => _backCommand;

		/// <summary>
		/// Centre de la map.
		/// </summary>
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

		/// <summary>
		/// Model de control des pages de collection.
		/// </summary>
		public SettingPagesControlModel CollectionPages => _collectionPages;

		/// <summary>
		/// Model de control des pages de galerie.
		/// </summary>
		public SettingPagesControlModel GalleryPages => _galleryPages;

		/// <summary>
		/// Model de control des pages de nuit.
		/// </summary>
		public SettingPagesControlModel NightPages => _nightPages;

		/// <summary>
		/// Latitude.
		/// </summary>
		public double? Latitude
		{
			get => _latitude;
			set
			{
				if (_latitude != value)
				{
					_latitude = value;
					OnPropertyChanged("Latitude");
					// Every accepted edit revalidates and, when valid, writes straight to the
					// settings.
					RefreshCoordinates();
				}
			}
		}

		/// <summary>
		/// Texte d'erreur pour localization latitude et longitude.
		/// </summary>
		public string LocalisationError
		{
			get => _localisationError;
			set
			{
				if (_localisationError != value)
				{
					_localisationError = value;
					OnPropertyChanged("LocalisationError");
				}
			}
		}

		/// <summary>
		/// Longitude.
		/// </summary>
		public double? Longitude
		{
			get => _longitude;
			set
			{
				if (_longitude != value)
				{
					_longitude = value;
					OnPropertyChanged("Longitude");
					RefreshCoordinates();
				}
			}
		}

		/// <summary>
		/// Position sur la map.
		/// </summary>
		public Location Position
		{
			get => _position;
			set
			{
				if (_position != value)
				{
					_position = value;
					OnPropertyChanged("Position");
				}
			}
		}

		/// <summary>
		/// Liste des apps pour le work export.
		/// </summary>
		public List<WorkAppList> WorkApps => _workApps;

		/// <summary>
		/// Niveau de zoom de la map.
		/// </summary>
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

		/// <summary>
		/// Constructeur.
		/// </summary>
		public SettingsViewModel()
		{
			_collectionPages = new SettingPagesControlModel(SettingPageTypes.Collection);
			_galleryPages = new SettingPagesControlModel(SettingPageTypes.Gallery);
			_nightPages = new SettingPagesControlModel(SettingPageTypes.Night);

			// Fields are set directly instead of through the setters. The setters would call
			// RefreshCoordinates with only one coordinate assigned and report a pairing error.
			_latitude = MainViewModel.Instance.Settings.PositionLatitude;
			_longitude = MainViewModel.Instance.Settings.PositionLongitude;
			_position = null;

			_workApps = new List<WorkAppList>();
			_workApps.Add(WorkAppList.Aucun);
			_workApps.Add(WorkAppList.Pixinsight);
			_workApps.Add(WorkAppList.Siril);

			// Initial map zoom level.
			_zoom = 14;

			if (_latitude.HasValue && _longitude.HasValue)
			{
				_center = new Location(_latitude.Value, _longitude.Value);
			}
			else
			{
				// Fallback map center used when no position is saved.
				_center = new Location(45.2719444, 5.85888888);
			}

			// Runs once with both values loaded. It also writes them back to the settings when
			// they are valid.
			RefreshCoordinates();
		}

		#region Méthodes

		/// <summary>
		/// Libération des ressources paire.
		/// </summary>
		protected override void OnDispose()
		{
			if (_collectionPages != null)
			{
				_collectionPages.Dispose();
				_collectionPages = null;
			}
			if (_galleryPages != null)
			{
				_galleryPages.Dispose();
				_galleryPages = null;
			}
			if (_nightPages != null)
			{
				_nightPages.Dispose();
				_nightPages = null;
			}
		}

		/// <summary>
		/// Création des commandes du ViewModel.
		/// </summary>
		protected override void OnInitializeCommand()
		{
			_backCommand = new RelayCommand(OnBackCommandExecute);
		}

		/// <summary>
		/// Création des touches attendus pour les commandes.
		/// </summary>
		protected override void OnInitializeKeyStates()
		{
			_keyStates = new List<KeyState>();

			_keyStates.Add(new KeyState(Key.Enter, _backCommand));
		}

		/// <summary>
		/// Action de la commande retour.
		/// </summary>
		private void OnBackCommandExecute(object parameter)
		{
			try
			{
				// A pending restart or refresh replays Startup instead of returning straight to
				// the home page.
				if(MainViewModel.Instance.Settings.Restart || MainViewModel.Instance.Settings.Refresh)
				{
					MainViewModel.Instance.Startup();
				}
				else
				{
					MainViewModel.Instance.Content = new HomeViewModel();
				}
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}

		/// <summary>
		/// Rafraichie les valeur de coordonnée de position.
		/// </summary>
		private void RefreshCoordinates()
		{
			string error = null;

			if (_latitude != null)
			{
				// Bounds are inclusive: 90 and -180 are accepted, 90.5 is not.
				if (_latitude < -90 || _latitude > 90)
				{
					error = "La valeur de latitude n'est pas correcte.\r\n";
				}
			}

			if (_longitude != null)
			{
				if (_longitude < -180 || _longitude > 180)
				{
					// The += also works when error is still null, because string concatenation
					// treats null as empty. A valid latitude with longitude 200 yields only the
					// longitude message.
					error += "La valeur de longitude n'est pas correcte.\r\n";
				}
			}

			// Exactly one of the two values is set. This is reported even when the value that is
			// set is within range.
			if ((_latitude == null && _longitude != null) || (_latitude != null && _longitude == null))
			{
				error += "Les valeurs de latitude et longitude doivent être renseignées ensemble et être correcte.";
			}

			LocalisationError = error;

			// On any error the marker is hidden and the saved settings keep their previous values.
			if (!string.IsNullOrWhiteSpace(error))
			{
				Position = null;
				return;
			}

			if (_latitude.HasValue && _longitude.HasValue)
			{
				Position = new Location(_latitude.Value, _longitude.Value);

				MainViewModel.Instance.Settings.PositionLatitude = _latitude;
				MainViewModel.Instance.Settings.PositionLongitude = _longitude;
			}
			else
			{
				// Only reached when both values are null: clearing both coordinates also clears
				// the saved position.
				Position = null;

				MainViewModel.Instance.Settings.PositionLatitude = null;
				MainViewModel.Instance.Settings.PositionLongitude = null;
			}
		}

		#endregion
	}
}
