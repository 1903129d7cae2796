/*
 * Backs a popup that searches nights by date range, site, equipment, title and target, and returns
 * the night the user picks. When it loads, it fills the equipment and site pick lists from the
 * source commands. If a target was passed in, it also runs the search at once. Each search wraps
 * the raw results in new data models, clears the selection and disposes the previous result models
 * before publishing the new list. Validation puts the selected night under the key "Night" in
 * Values and closes with a true result. Disposal spares that night so the caller can keep using
 * it.
 */
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
  /// <summary>
  /// ViewModel de PopupFindNight
  /// </summary>
  public sealed class FindNightPopupViewModel : PopupViewModel
  {
    #region FIELDS

    /// <summary>
    /// Filter state sent to NightSearch as is: the two date bounds, the title and target text, and
    /// the site and equipment reduced to their ID, or null when none is selected.
    /// </summary>
    private string _title;
    private string _target;
    private DateTime? _dateMin;
    private DateTime? _dateMax;
    private SourceNightDataModel _currentItem;
    private SourceSiteDataModel _currentSite;
    private SourceEquipmentDataModel _currentEquipement;
    private List<SourceSiteDataModel> _sites;
    /// <summary>
    /// Holds the data models this popup created for the latest search; they are disposed when a new
    /// search replaces them or when the popup is disposed, except the one handed to the caller.
    /// </summary>
    private List<SourceNightDataModel> _items;
    private List<SourceEquipmentDataModel> _equipements;
    private RelayCommand _searchCommand;
    private RelayCommand<string> _clearCommand;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Command Clear : date, site, equipment, title, target
    /// </summary>
    public ICommand ClearCommand => _clearCommand;

    /// <summary>
    /// Détail de l'équipement associé à la nuit
    /// </summary>
    public SourceEquipmentDataModel CurrentEquipment
    {
      get => _currentEquipement;
      set { if (_currentEquipement != value) { _currentEquipement = value; OnPropertyChanged(nameof(CurrentEquipment)); } }
    }

    /// <summary>
    /// Détail de la nuit sélectionnée
    /// </summary>
    public SourceNightDataModel CurrentItem
    {
      get => _currentItem;
      set { if (_currentItem != value) { _currentItem = value; OnPropertyChanged(nameof(CurrentItem)); } }
    }

    /// <summary>
    /// Site sélectionné
    /// </summary>
    public SourceSiteDataModel CurrentSite
    {
      get => _currentSite;
      set { if (_currentSite != value) { _currentSite = value; OnPropertyChanged(nameof(CurrentSite)); } }
    }

    /// <summary>
    /// Date maximum recherchée
    /// </summary>
    public DateTime? DateMax
    {
      get => _dateMax;
      set { if (_dateMax != value) { _dateMax = value; OnPropertyChanged(nameof(DateMax)); } }
    }

    /// <summary>
    /// Date minimum recherchée
    /// </summary>
    public DateTime? DateMin
    {
      get => _dateMin;
      set { if (_dateMin != value) { _dateMin = value; OnPropertyChanged(nameof(DateMin)); } }
    }

    /// <summary>
    /// Liste de tout les équipements
    /// </summary>
    public List<SourceEquipmentDataModel> Equipments
    {
      get => _equipements;
      set { if (_equipements != value) { _equipements = value; OnPropertyChanged(nameof(Equipments)); } }
    }

    /// <summary>
    /// Liste des nuit résultas de la recherche
    /// </summary>
    public List<SourceNightDataModel> Items
    {
      get => _items;
      set { if (_items != value) { _items = value; OnPropertyChanged(nameof(Items)); } }
    }

    /// <summary>
    /// Command Search
    /// </summary>
    public ICommand SearchCommand => _searchCommand;

    /// <summary>
    /// Liste des sites exitants
    /// </summary>
    public List<SourceSiteDataModel> Sites
    {
      get => _sites;
      set { if (_sites != value) { _sites = value; OnPropertyChanged(nameof(Sites)); } }
    }

    /// <summary>
    /// Cible recherchée
    /// </summary>
    public string Target
    {
      get => _target;
      set { if (_target != value) { _target = value; OnPropertyChanged(nameof(Target)); } }
    }
    
    /// <summary>
    /// Titre recherché
    /// </summary>
    public string Title
    {
      get => _title;
      set { if (_title != value) { _title = value; OnPropertyChanged(nameof(Title)); } }
    }

    #endregion

    #region CONSTRUCTOR  

    /// <summary>
    /// Constructeur
    /// </summary>
    public FindNightPopupViewModel()
    {      
    }

    /// <summary>
    /// Constructeur
    /// </summary>
    public FindNightPopupViewModel(string target)
    {
      // An empty target is stored as null, the same value the "target" clear sets.
      // GalleryAddPopupViewModel passes string.Empty when no target is chosen.
      if (target == string.Empty)
      {
        target = null;
      }
      _target = target;
    }

    /// <summary>
    /// Constructeur
    /// </summary>
    public FindNightPopupViewModel(DateTime date)
    {      
      // Only the lower date bound is preset. _target stays null, so no search runs automatically
      // on load.
      _dateMin = date;
    }

    #endregion

    #region METHODS

    /// <summary>
    /// Libération de la mémoire
    /// </summary>
    protected override void OnDispose()
    {
      // Sites and equipments are disposed in full, the selected ones included, because they only
      // feed the filters and are never handed out.
      if (_sites is not null)
      {
        foreach (var item in _sites)
        {
          item.Dispose();
        }
        _sites.Clear();
        _sites = null;
      }

      if (_items is not null)
      {
        foreach (var item in _items)
        {
          // The selected night is skipped because OnValidateCommandExecute gave it to the caller
          // through Values; disposing it here would leave the caller holding a disposed object.
          if (item != _currentItem)
          {
            item.Dispose();
          }
        }
        _items.Clear();
        _items = null;
      }

      if (_equipements is not null)
      {
        foreach (var item in _equipements)
        {
          item.Dispose();
        }
        _equipements.Clear();
        _equipements = null;
      }

      _currentItem = null;
      _currentSite = null;
    }

    /// <summary>
    /// initialisation des commandes
    /// </summary>
    protected override void OnInitializeCommand()
    {
      // The key bindings below read _searchCommand, so they would get null if they were built
      // before this runs.
      _searchCommand = new RelayCommand(OnSearchCommandExecute);
      _clearCommand = new RelayCommand<string>(OnClearCommandExecute);
    }

    /// <summary>
    /// Initialisation des raccourcie clavier
    /// </summary>
    protected override void OnInitializeKeyStates()
    {
      // Enter runs the search, not validation, so picking a result must be confirmed through
      // ValidateCommand.
      _keyStates = [
        new(System.Windows.Input.Key.Escape, CancelCommand),
        new(System.Windows.Input.Key.Enter, _searchCommand)
      ];
    }

    /// <summary>
    /// Loaded command
    /// </summary>
    protected override void OnLoadedCommandExecute(object parameter)
    {
      try
      {
        // Paired with LoadingEnd in the finally block, so the loading state ends even when a load
        // throws.
        MainViewModel.Instance.LoadingStart();

        // Chargement de la liste des équipements
        LoadEquipements();
        // Chargement de la liste des sites
        LoadSites();

        // Si la cible n'est pas null
        if (!string.IsNullOrWhiteSpace(_target))
        {
          // Searches at once with the constructor's target, so a caller that already knows the
          // target sees matching nights without pressing Enter.
          OnSearchCommandExecute(null);
        }
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
      finally
      {
        MainViewModel.Instance.LoadingEnd();
      }
    }

    /// <summary>
    /// Vaide command
    /// </summary>
    protected override void OnValidateCommandExecute(object parameter)
    {
      try
      {
        // Without a selection there is nothing to return; a message is shown and the popup stays
        // open.
        if (_currentItem is null)
        {
          CoreMVVM.ShowInformation("Vous devez sélectionner une nuit dans la liste résultat.");
          return;
        }
        // GalleryAddPopupViewModel reads this same key back in PopupNightClose.
        Values.Add("Night", _currentItem);
        Close(true);
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }
    
    /// <summary>
    /// Chargement de la liste des équipements
    /// </summary>
    private void LoadEquipements()
    {
      var query = MainViewModel.Instance.Source.Commands.EquipmentList();
      var items = new List<SourceEquipmentDataModel>();
      foreach (var item in query)
      {
        items.Add(new SourceEquipmentDataModel(item));
      }
      Equipments = items;
    }

    /// <summary>
    /// Chargement de la liste des sites
    /// </summary>
    private void LoadSites()
    {
      var query = MainViewModel.Instance.Source.Commands.SiteList();
      var items = new List<SourceSiteDataModel>();
      foreach (var item in query)
      {
        items.Add(new SourceSiteDataModel(item));
      }
      Sites = items;
    }

    /// <summary>
    /// Click sur la commande Clear
    /// </summary>
    private void OnClearCommandExecute(string parameter) 
    {
      try
      {
        // The parameter names the filter to reset. For example, "date" clears both bounds. Null or
        // an unknown value matches no case and does nothing.
        switch (parameter)
        {
          case "date":
            DateMin = null;
            DateMax = null;
            break;
          case "site":
            CurrentSite = null;
            break;
          case "equipment":
            CurrentEquipment = null;
            break;
          case "title":
            Title = null;
            break;
          case "target":
            Target = null;
            break;
        }        
      }
      catch(Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Rechercher des nuits correspondant à la recherche
    /// </summary>
    private void OnSearchCommandExecute(object parameter)
    {
      try
      {
        MainViewModel.Instance.LoadingStart();

        // The null-conditional operators turn a missing site or equipment selection into a null ID
        // for the query.
        var query = MainViewModel.Instance.Source.Commands.NightSearch(DateMin, DateMax, _currentSite?.ID, _currentEquipement?.ID, _title, _target);
        var items = new List<SourceNightDataModel>();

        foreach (var item in query)
        {
          items.Add(new SourceNightDataModel(item, false));
        }

        // The selection is cleared before the old models are disposed, so CurrentItem never refers
        // to a disposed object. The whole old list, including any previous selection, is then
        // disposed.
        CurrentItem = null;
        if (_items is not null)
        {
          foreach (var item in _items)
          {
            item.Dispose();
          }
        }
        // A new list instance is assigned every time, so the inequality check in the setter always
        // passes and the view is notified.
        Items = items;
      }
      catch (Exception ex)
      {        
        CoreMVVM.ShowError(ex, false);
      }
      finally
      {
        MainViewModel.Instance.LoadingEnd();
      }
    }

    #endregion
  }
}
