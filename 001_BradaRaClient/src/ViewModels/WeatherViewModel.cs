using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.Models;
using BradaRa.Client.Models.Weather;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;
using BradaRa.Common.RESTEngine;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.ViewModels;

/// <summary>
/// ViewModel utilisé pour l'affichage de la météo
/// </summary>
public sealed class WeatherViewModel : BaseViewModel
{
	/// <summary>
	/// Lien depuis le calendrier
	/// </summary>
	private DateTime? _linkedDay;

	#region Models

	/// <summary>
	/// Météo
	/// </summary>
	private WeatherDataModel? _weather;

	/// <summary>
	/// Jour sélectionné
	/// </summary>
	private WeatherPrevisionDayDataModel? _day;

	#endregion

	/// <summary>
	/// Site en cours
	/// </summary>
	private SourceSiteDataModel? _current;

	/// <summary>
	/// Liste des sites
	/// </summary>
	private List<SourceSiteDataModel> _sites;

	/// <summary>
	/// Liste des phases d'observation à estimer
	/// </summary>
	private List<WeatherAstroNightDataModel>? _astroNights;

	#region Properties

	#region Commands

	private RelayCommand _backCommand;

	private RelayCommand<WeatherPrevisionDayDataModel> _dayCommand;

	#endregion

	#endregion

	#region Constructor

	/// <summary>
	/// Constructeur
	/// </summary>
	public WeatherViewModel()
	{
		_weather = null;
		_sites = new List<SourceSiteDataModel>();
		_astroNights = null;
		_linkedDay = null;
	}

	/// <summary>
	/// Constructeur
	/// </summary>
	public WeatherViewModel(DateTime day) : this()
	{
		// This day is selected after the first forecast loads, instead of the first day.
		_linkedDay = day;
	}

	#endregion

	/// <summary>
	/// A la destruction du ViewModel
	/// </summary>
	protected override void OnDispose()
	{
		if (_weather != null)
		{
			_weather.Dispose();
			_weather = null;
		}
		if (_day != null)
		{
			_day.Dispose();
			_day = null;
		}
		if (_sites != null)
		{
			foreach (var s in _sites)
			{
				s.Dispose();
			}
			_sites.Clear();
			_sites = null;
		}
		if (_astroNights != null)
		{
			foreach (var n in _astroNights)
			{
				n.Dispose();
			}
			_astroNights.Clear();
			_astroNights = null;
		}
	}

	/// <summary>
	/// Initialisation des commandes
	/// </summary>
	protected override void OnInitializeCommand()
	{
		_backCommand = new RelayCommand(OnBackCommandExecute);
		_dayCommand = new RelayCommand<WeatherPrevisionDayDataModel>(OnDayCommandExecute);
	}

	/// <summary>
	/// Initialisation des touches
	/// </summary>
	protected override void OnInitializeKeyStates()
	{
		_keyStates = new List<KeyState>();
		_keyStates.Add(new KeyState(Key.Escape, _backCommand));
	}

	/// <summary>
	/// A l'affichage de la page
	/// </summary>
	protected override async void OnLoadedCommandExecute(object parameter)
	{
		try
		{
			MainViewModel.Instance.LoadingStart();

			#region Sites

			// Les sites sont récupérés depuis la base locale
			_sites = new List<SourceSiteDataModel>();

			// Créé un site spécial qui utilise les coordonnées de l'application (si elles sont renseignées)
			if (MainViewModel.Instance.Settings.IsPositionSet)
			{
				// This synthetic site is added first, so it becomes the default selection. The !
				// operators rely on IsPositionSet meaning both coordinates are present.
				var site = new DataSite();
				site.Name = "[Application]";
				site.Description = "Information de position renseigné par défaut dans l'application.";
				site.Latitude = MainViewModel.Instance.Settings.PositionLatitude!.Value;
				site.Longitude = MainViewModel.Instance.Settings.PositionLongitude!.Value;
				_sites.Add(new SourceSiteDataModel(site));
			}

			// Ajoute les sites enregistrés
			foreach (var siteData in MainViewModel.Instance.Source.Commands.SiteList())
			{
				_sites.Add(new SourceSiteDataModel(siteData));
			}

			#endregion

			#region Météo (premier site)

			// Le premier site est sélectionné par défaut
			if (_sites.Count > 0)
			{
				// Charge la météo du premier site
				_current = _sites[0];
				// The field is assigned directly rather than through Current, so the setter's
				// fire-and-forget load is skipped. Awaiting here guarantees _weather is set before
				// the linked-day lookup.
				await LoadCurrentSiteWeatherAsync();
			}

			// Affiche le jour sélectionné initialement
			if (_current != null && _weather != null && _linkedDay.HasValue)
			{
				// This replaces the first-day selection made by the load. If the linked day is not
				// in the forecast, FirstOrDefault gives null and no day is selected.
				Day = _weather.Prevision.Days.Where(p => p.Date.IsSameDate(_linkedDay.Value)).FirstOrDefault();
			}

			#endregion

			#region Update

			// Raised by hand because _sites and _current were set through their fields.
			OnPropertyChanged(nameof(Current));
			OnPropertyChanged(nameof(Sites));
			OnPropertyChanged(nameof(HaveSites));

			#endregion
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
		finally
		{
			MainViewModel.Instance.LoadingEnd();
		}
	}

	/// <summary>
	/// Appel le service REST pour une position
	/// </summary>
	private async Task<WeatherDataModel?> CallWeatherService(double latitude, double longitude)
	{
		// Appel le service
		var site = _current;
		RESTResult<WeatherDTO>? response = null;
		try
		{
			// Appel REST
            response = await WeatherBLL.Forecast(latitude, longitude, 7);
			if (response.IsError)
			{
				CoreMVVM.Log(response.Exception, true);
				if (await MainViewModel.Instance.NoInternetMessage())
				{
					// Depending on the user's answer to the message, the page returns to home.
					OnBackCommandExecute(null);
				}
				return null;
			}
		}
		catch (System.Exception exc)
		{
			CoreMVVM.Log(exc, true);
			if (await MainViewModel.Instance.NoInternetMessage())
			{
				OnBackCommandExecute(null);
			}
			return null;
		}

		// Abandonne la réponse si le site a changé pendant l'appel
		if (site != _current)
		{
			// A response for a site that is no longer current is dropped, and AstroNights is left
			// untouched.
			return null;
		}

		// Créé les données météo
		var weather = new WeatherDataModel(response.Result);
		weather.Latitude = latitude;
		weather.Longitude = longitude;
		weather.TimeStamp = DateTime.Now;
		// An empty list of good nights is exposed as null.
		AstroNights = weather.GoodNights.Count > 0 ? weather.GoodNights : null;
		return weather;
	}

	/// <summary>
	/// Charge la météo si le site a changé
	/// </summary>
	private async void LoadCurrentSiteWeather()
	{
		// Property setters cannot await, so this wrapper starts the load. Exceptions are caught
		// inside LoadCurrentSiteWeatherAsync.
		await LoadCurrentSiteWeatherAsync();
	}

	/// <summary>
	/// Charge la météo si le site a changé
	/// </summary>
	private async Task LoadCurrentSiteWeatherAsync()
	{
		try
		{
			MainViewModel.Instance.LoadingStart();

			// Remet à zero les sélections
			Weather = null;
			Day = null;
			UnSelectAllDay();

			// Ne fait rien si aucun site courant
			if (_current == null)
			{
				return;
			}

			// Charge la météo (abandonnée si le site a changé pendant l'appel)
			var site = _current;
			var weather = await CallWeatherService(_current.Latitude, _current.Longitude);
			// If Current changed during the call, a newer load owns Weather, so this one leaves it
			// alone.
			if (site != _current)
			{
				return;
			}
			Weather = weather;

			// Sélectionne le premier jour
			if (_weather != null && _weather.Prevision != null && _weather.Prevision.Days.Count > 0)
			{
				Day = _weather.Prevision.Days[0];
			}
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
		finally
		{
			MainViewModel.Instance.LoadingEnd();
		}
	}

	/// <summary>
	/// Bouton Retour
	/// </summary>
	private void OnBackCommandExecute(object parameter)
	{
		try
		{
			MainViewModel.Instance.Content = new HomeViewModel();
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
	}

	/// <summary>
	/// Bouton d'un jour
	/// </summary>
	private void OnDayCommandExecute(WeatherPrevisionDayDataModel parameter)
	{
		try
		{
			// Enlève la mise en surbrillance de tous les jours
			UnSelectAllDay();

			// Met en surbrillance le jour sélectionné
			Day = parameter;
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
	}

	/// <summary>
	/// Enlève la selection de tous les jours
	/// </summary>
	private void UnSelectAllDay()
	{
		if (_weather == null)
		{
			return;
		}

		foreach (var day in _weather.Prevision.Days)
		{
			day.IsSelected = false;
		}
	}

	/// <summary>
	/// Phases d'observation à estimer
	/// </summary>
	public List<WeatherAstroNightDataModel>? AstroNights
	{
		get { return _astroNights; }
		set
		{
			if (_astroNights != value)
			{
				_astroNights = value;
				OnPropertyChanged(nameof(AstroNights));
			}
		}
	}

	/// <summary>
	/// Commande Retour
	/// </summary>
	public ICommand BackCommand
	{
		get { return _backCommand; }
	}

	/// <summary>
	/// Site en cours
	/// </summary>
	public SourceSiteDataModel? Current
	{
		get { return _current; }
		set
		{
			if (_current != value)
			{
				_current = value;
				OnPropertyChanged(nameof(Current));
				LoadCurrentSiteWeather();
			}
		}
	}

	/// <summary>
	/// Jour de prévision sélectionné
	/// </summary>
	public WeatherPrevisionDayDataModel? Day
	{
		get { return _day; }
		set
		{
			if (_day != value)
			{
				_day = value;
				OnPropertyChanged(nameof(Day));

				// Only one day is ever highlighted: every day is cleared before the new one is
				// marked.
				UnSelectAllDay();
				if (_day != null)
				{
					_day.IsSelected = true;
				}
			}
		}
	}

	/// <summary>
	/// Commande d'un jour
	/// </summary>
	public ICommand DayCommand
	{
		get { return _dayCommand; }
	}

	/// <summary>
	/// Indique si l'utilisateur a des sites référencés
	/// </summary>
	public bool HaveSites
	{
		get { return _sites.Count > 0; }
	}

	/// <summary>
	/// Liste des sites référencés
	/// </summary>
	public List<SourceSiteDataModel> Sites
	{
		get { return _sites; }
	}

	/// <summary>
	/// Météo
	/// </summary>
	public WeatherDataModel? Weather
	{
		get { return _weather; }
		set
		{
			if (_weather != value)
			{
				_weather = value;
				OnPropertyChanged(nameof(Weather));
			}
		}
	}
}
