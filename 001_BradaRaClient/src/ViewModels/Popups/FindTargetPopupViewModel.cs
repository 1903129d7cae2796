/*
 * Backs a popup that looks up targets in the referential by free text and returns the chosen one.
 * SearchCommand, also bound to Enter, rejects blank input and queries with the lowercased text. It
 * wraps each hit in a new data model and disposes the previous results after clearing the
 * selection. Validation stores the selected target under "Target" in Values and closes with true.
 * Disposal spares that target because the caller takes it over.
 */
using BradaRa.Client.DataModels.References;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
  /// <summary>
  /// ViewModel de PopupFindTarget
  /// </summary>
  public sealed class FindTargetPopupViewModel : PopupViewModel
  {
    #region FIELDS    

    private string _search;          
    private ReferenceTargetDataModel _currentItem;
    private List<ReferenceTargetDataModel> _items;
    private RelayCommand _searchComand;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Item de la liste sélectionnée
    /// </summary>
    public ReferenceTargetDataModel CurrentItem
    {
      get => _currentItem;
      set { if (_currentItem != value) { _currentItem = value; OnPropertyChanged(nameof(CurrentItem)); } }
    }

    /// <summary>
    /// Liste résultat de la recherche
    /// </summary>
    public List<ReferenceTargetDataModel> Items
    {
      get => _items;
      set { if (_items != value) { _items = value; OnPropertyChanged(nameof(Items)); } }
    }

    /// <summary>
    /// contenu du champs rechercher
    /// </summary>
    public string Search
    {
      get => _search;
      set { if (_search != value) { _search = value; OnPropertyChanged(nameof(Search)); } }
    }

    /// <summary>
    /// Command Search
    /// </summary>
    public ICommand SearchCommand => _searchComand;

    #endregion

    #region CONSTRUCTOR    

    /// <summary>
    /// Constructeur
    /// </summary>
    public FindTargetPopupViewModel()
    {
    }

    #endregion    

    #region METHODS

    /// <summary>
    /// Libération de la mémoire
    /// </summary>
    protected override void OnDispose()
    {
      if (_items is not null)
      {
        foreach (var item in _items)
        {
          // The selected target is left alive because it was handed to the caller through Values.
          if (item != _currentItem)
          {
            item.Dispose();
          }
        }        
        _items.Clear();
        _items = null;
      }
      _currentItem = null;
    }    

    /// <summary>
    /// initialisation des commandes
    /// </summary>
    protected override void OnInitializeCommand()
    {
      _searchComand = new RelayCommand(OnSearchCommandExecute);
    }

    /// <summary>
    /// initialisation des raccourcies claviers
    /// </summary>
    protected override void OnInitializeKeyStates()
    {
      _keyStates = 
      [
        new(Key.Escape, CancelCommand),
        new(Key.Enter, _searchComand)
      ];
    }

    /// <summary>
    /// Validation de la commande
    /// </summary>
    protected override void OnValidateCommandExecute(object parameter)
    {
      try
      {
        // Without a selection a message is shown and the popup stays open.
        if (_currentItem is null)
        {
          CoreMVVM.ShowInformation("Vous devez sélectionner une cible.");
          return;
        }
        // GalleryAddPopupViewModel reads this key back in PopupTargetClose.
        Values.Add("Target", _currentItem);
        Close(true);
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Rechercher des item dans le champs de recherhche référentiel
    /// </summary>
    private void OnSearchCommandExecute(object parameter)
    {
      try 
      { 
        // Null, empty or whitespace-only input shows a message and leaves the current results and
        // selection untouched.
        if(string.IsNullOrWhiteSpace(_search))
        {
          CoreMVVM.ShowInformation("Vous devez saisir quelque chose dans le champs de recherche.");
          return;
        }

        // The text is lowercased before the query; for example, "M31" is sent as "m31".
        var query = MainViewModel.Instance.Referential.Commands.TargetSearch(_search.ToLower());
        var items = new List<ReferenceTargetDataModel>();

        foreach (var item in query)
        {
          items.Add(new ReferenceTargetDataModel(item));
        }

        // The selection is cleared first so it never refers to a model disposed just below.
        CurrentItem = null;
        if (_items is not null)
        {
          foreach (var item in _items)
          {
            item.Dispose();
          }
        }
        Items = items;
      }
      catch(Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    #endregion
  }
}
