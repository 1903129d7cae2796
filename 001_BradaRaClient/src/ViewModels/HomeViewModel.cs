/*
 * Acts as the home screen: commands and keyboard shortcuts replace the main content with a new
 * screen view model, open information popups or quit. On load and on Refresh, WeatherPrevision
 * throws away the previous forecast and then stops unless internet use is allowed, a home weather
 * option is on and a position is set. When all three hold, it fetches a seven-day forecast and
 * publishes the Weather and AstroNights models plus the two popup flags the view binds to. The
 * weather models are owned here and disposed both before each refresh and in OnDispose.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;
using BradaRa.Client.Models;
using BradaRa.Client.DataModels;
using BradaRa.Common.RESTEngine;

#nullable enable

namespace BradaRa.Client.ViewModels;

public sealed class HomeViewModel : BaseViewModel
{
    /// <summary>
    /// Visibility flags for the night and weather popups; each WeatherPrevision run resets them to
    /// false before deciding again.
    /// </summary>
    private Boolean _nightPopup;
    private Boolean _weatherPopup;
    /// <summary>
    /// Forecast model for the saved position; null until a fetch succeeds, and whenever the early
    /// checks stop the refresh.
    /// </summary>
    private WeatherDataModel? _weather;
    /// <summary>
    /// Favourable nights taken from the forecast; null rather than an empty list when there are
    /// none.
    /// </summary>
    private List<WeatherAstroNightDataModel>? _astroNights;

    private RelayCommand? _bugCommand;
    private RelayCommand? _collectionCommand;
    private RelayCommand? _nightsCommand;
    private RelayCommand? _galleryCommand;
    private RelayCommand? _placeSettingsCommand;
    private RelayCommand? _mapsGAGCommand;
    private RelayCommand? _weatherCommand;
    private RelayCommand? _quitCommand;
    private RelayCommand? _parameterCommand;
    private RelayCommand? _importCommand;
    private RelayCommand? _aboutCommand;
    private RelayCommand? _materialsCommand;
    private RelayCommand? _changeLogCommand;
    private RelayCommand? _syncCommand;
    private RelayCommand? _filesCommand;

    private RelayCommand<WeatherAstroNightDataModel>? _astroNightLinkCommand;
    private RelayCommand<WeatherPrevisionDayDataModel>? _weatherLinkCommand;

    public ICommand AboutCommand
    {
        get { return _aboutCommand!; }
    }

    public ICommand AstroNightLinkCommand
    {
        get { return _astroNightLinkCommand!; }
    }

    /// <summary>
    /// Setter notifies only on a new reference; WeatherPrevision sets it to null first, then to the
    /// forecast's list.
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

    public ICommand BugCommand
    {
        get { return _bugCommand!; }
    }

    public ICommand ChangeLogCommand
    {
        get { return _changeLogCommand!; }
    }

    public ICommand CollectionCommand
    {
        get { return _collectionCommand!; }
    }

    public ICommand FilesCommand
    {
        get { return _filesCommand!; }
    }

    public ICommand GalleryCommand
    {
        get { return _galleryCommand!; }
    }

    public ICommand ImportCommand
    {
        get { return _importCommand!; }
    }

    public ICommand MapsGAGCommand
    {
        get { return _mapsGAGCommand!; }
    }

    public ICommand MaterialsCommand
    {
        get { return _materialsCommand!; }
    }

    public ICommand NightsCommand
    {
        get { return _nightsCommand!; }
    }

    /// <summary>
    /// Set from the WeatherNightOnHome setting after a successful fetch, even when AstroNights is
    /// null.
    /// </summary>
    public Boolean NightPopup
    {
        get { return _nightPopup; }
        set
        {
            if (_nightPopup != value)
            {
                _nightPopup = value;
                OnPropertyChanged(nameof(NightPopup));
            }
        }
    }

    public ICommand ParameterCommand
    {
        get { return _parameterCommand!; }
    }

    public ICommand PlaceSettingsCommand
    {
        get { return _placeSettingsCommand!; }
    }

    public ICommand SyncCommand
    {
        get { return _syncCommand!; }
    }

    public ICommand QuitCommand
    {
        get { return _quitCommand!; }
    }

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

    public ICommand WeatherCommand
    {
        get { return _weatherCommand!; }
    }

    public ICommand WeatherLinkCommand
    {
        get { return _weatherLinkCommand!; }
    }

    /// <summary>
    /// Set from the WeatherOnHome setting after a successful fetch.
    /// </summary>
    public Boolean WeatherPopup
    {
        get { return _weatherPopup; }
        set
        {
            if (_weatherPopup != value)
            {
                _weatherPopup = value;
                OnPropertyChanged(nameof(WeatherPopup));
            }
        }
    }

    /// <summary>
    /// Starts with both popups hidden and no nights; the forecast is only requested once the view
    /// is loaded.
    /// </summary>
    public HomeViewModel() : base()
    {
        _nightPopup = false;
        _weatherPopup = false;
        _astroNights = null;
    }

    /// <summary>
    /// Public entry that reruns the forecast. WeatherPrevision is async void, so this returns
    /// before the data arrives.
    /// </summary>
    public void Refresh()
    {
        WeatherPrevision();
    }

    /// <summary>
    /// Disposes the forecast and each night entry, then nulls both fields so a later call does
    /// nothing.
    /// </summary>
    protected override void OnDispose()
    {
        if(_weather != null)
        {
            _weather.Dispose();
            _weather = null;
        }

        if (_astroNights != null)
        {
            foreach(WeatherAstroNightDataModel item in _astroNights)
            {
                item.Dispose();
            }

            _astroNights.Clear();
            _astroNights = null;
        }
    }

    /// <summary>
    /// Every command getter dereferences its field with !, so these instances must exist before the
    /// view reads the commands.
    /// </summary>
    protected override void OnInitializeCommand()
    {
        _bugCommand = new RelayCommand(OnBugCommandExecute);
        _collectionCommand = new RelayCommand(OnCollectionCommandExecute);
        _galleryCommand = new RelayCommand(OnGalleryCommandExecute);
        _nightsCommand = new RelayCommand(OnNightsCommandExecute);
        _placeSettingsCommand = new RelayCommand(OnPlaceSettingsCommandExecute);
        _mapsGAGCommand = new RelayCommand(OnMapsGAGCommandExecute);
        _weatherCommand = new RelayCommand(OnWeatherCommandExecute);
        _astroNightLinkCommand = new RelayCommand<WeatherAstroNightDataModel>(OnAstroNightLinkCommandExecute);
        _weatherLinkCommand = new RelayCommand<WeatherPrevisionDayDataModel>(OnWeatherLinkCommandExecute);
        _aboutCommand = new RelayCommand(OnAboutCommandExecute);
        _quitCommand = new RelayCommand(OnQuitCommandExecute);
        _parameterCommand = new RelayCommand(OnParameterCommandExecute);
        _importCommand = new RelayCommand(OnImportCommandExecute);
        _materialsCommand = new RelayCommand(OnMaterialsCommandExecute);
        _changeLogCommand = new RelayCommand(OnChangeLogCommandExecute);
        _syncCommand = new RelayCommand(OnSyncCommandExecute);
        _filesCommand = new RelayCommand(OnFilesCommandExecute);
    }

    /// <summary>
    /// Builds a new shortcut list, one key per screen, with Escape quitting. M (weather) and B
    /// (assistance) are registered only when the NoInternet parameter is off.
    /// </summary>
    protected override void OnInitializeKeyStates()
    {
        _keyStates = new List<KeyState>();
        _keyStates.Add(new KeyState(Key.I, _importCommand!));
        _keyStates.Add(new KeyState(Key.N, _nightsCommand!));
        _keyStates.Add(new KeyState(Key.G, _galleryCommand!));
        _keyStates.Add(new KeyState(Key.S, _placeSettingsCommand!));
        _keyStates.Add(new KeyState(Key.E, _materialsCommand!));
        _keyStates.Add(new KeyState(Key.C, _collectionCommand!));
        _keyStates.Add(new KeyState(Key.W, _mapsGAGCommand!));
        _keyStates.Add(new KeyState(Key.Y, _syncCommand!));
        _keyStates.Add(new KeyState(Key.P, _parameterCommand!));
        _keyStates.Add(new KeyState(Key.F, _filesCommand!));
        _keyStates.Add(new KeyState(Key.Escape, _quitCommand!));

        if (!MainViewModel.Instance.Params.NoInternet)
        {
            _keyStates.Add(new KeyState(Key.M, _weatherCommand!));
            _keyStates.Add(new KeyState(Key.B, _bugCommand!));
        }
    }

    /// <summary>
    /// WeatherPrevision handles its own errors; this call returns as soon as the method reaches its
    /// first await.
    /// </summary>
    protected override void OnLoadedCommandExecute(Object? parameter)
    {
        try
        {
            WeatherPrevision();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnAboutCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.PopupOpen<AboutPopupViewModel>();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Opens the weather screen positioned at the chosen night's Sunset; a null parameter does
    /// nothing.
    /// </summary>
    private void OnAstroNightLinkCommandExecute(WeatherAstroNightDataModel? parameter)
    {
        try
        {
            if (parameter != null)
            {
                MainViewModel.Instance.Content = new WeatherViewModel(parameter.Sunset);
            }
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Opens the assistance screen by replacing the main content; like the other navigation
    /// handlers, each call builds a new view model.
    /// </summary>
    private void OnBugCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new AssistanceViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnChangeLogCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.PopupOpen<ChangeLogPopupViewModel>();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Each navigation handler builds a fresh view model on every call, so no state carries over
    /// from a previous visit to that screen.
    /// </summary>
    private void OnCollectionCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new CollectionViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnFilesCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new FileManagerViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnGalleryCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new GalleryViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnImportCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new ImportViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnMapsGAGCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new MapsGAGViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnMaterialsCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new MaterialsViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnNightsCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new NightsViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnParameterCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new SettingsViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnPlaceSettingsCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new SiteManagmentViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    private void OnSyncCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new SynchroViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Escape on this screen quits the application through CoreMVVM.
    /// </summary>
    private void OnQuitCommandExecute(Object? parameter)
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

    private void OnWeatherCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new WeatherViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Opens the weather screen at the chosen forecast day's Date; a null parameter does nothing.
    /// </summary>
    private void OnWeatherLinkCommandExecute(WeatherPrevisionDayDataModel? parameter)
    {
        try
        {
            if (parameter != null)
            {
                MainViewModel.Instance.Content = new WeatherViewModel(parameter.Date);
            }
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Clears the previous state first and then returns early on three checks, which leaves both
    /// popups hidden and both models null. The checks are: NoInternet set, both home weather
    /// settings off, or no saved position. Otherwise it requests seven days of forecast for the
    /// saved latitude and longitude. It builds the model and raises each popup according to its own
    /// setting.
    /// </summary>
    private async void WeatherPrevision()
    {
        try
        {
            NightPopup = false;
            WeatherPopup = false;

            // The night entries are disposed before the list is dropped, and only then is the
            // forecast disposed.
            if (AstroNights != null)
            {
                foreach (WeatherAstroNightDataModel night in AstroNights)
                {
                    night.Dispose();
                }
            }
            AstroNights = null;

            if (Weather != null)
            {
                Weather.Dispose();
                Weather = null;
            }

            if (MainViewModel.Instance.Params.NoInternet)
            {
                return;
            }

            if (!MainViewModel.Instance.Settings.WeatherOnHome && !MainViewModel.Instance.Settings.WeatherNightOnHome)
            {
                return;
            }

            // The latitude and longitude are read with ! below, which relies on IsPositionSet
            // meaning both values are present.
            if (!MainViewModel.Instance.Settings.IsPositionSet)
            {
                return;
            }

            // Récupération de la météo
            RESTResult<Models.Weather.WeatherDTO> result = await WeatherBLL.Forecast(MainViewModel.Instance.Settings.PositionLatitude!.Value, MainViewModel.Instance.Settings.PositionLongitude!.Value, 7);
            // An error result ends the refresh silently, leaving the cleared state in place with
            // no message shown.
            if (result.IsError)
            {
                return;
            }

            // Stores the position used for the request and the local time of the fetch alongside
            // the forecast.
            Weather = new WeatherDataModel(result.Result!);
            Weather.Latitude = MainViewModel.Instance.Settings.PositionLatitude!.Value;
            Weather.Longitude = MainViewModel.Instance.Settings.PositionLongitude!.Value;
            Weather.TimeStamp = DateTime.Now;

            // Popup météo de la prévision ?
            WeatherPopup = MainViewModel.Instance.Settings.WeatherOnHome;

            // Détection de nuit astronomique favorable
            AstroNights = Weather.GoodNights.Count > 0 ? Weather.GoodNights : null;
            // NightPopup follows its setting independently of WeatherPopup, so either popup can
            // show without the other.
            NightPopup = MainViewModel.Instance.Settings.WeatherNightOnHome;
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }
}
