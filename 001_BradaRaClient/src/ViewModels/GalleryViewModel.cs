/*
 * Shows stored source results page by page, grouped by the catalog of each result's target, with
 * filter criteria, per-catalog totals, an image viewer and commands to attach or detach a night.
 * On load, RefreshTotals builds the totals list and InitFilter counts the filtered results to set
 * up pagination. A "PageChanged" signal carrying a page number then makes LoadGalleryPage query
 * that page and regroup it. _filter is the one criteria object shared by the filter control, the
 * count query and the page query, so counts and pages stay consistent. _saveSelection carries a
 * result from the moment the night popup opens until its close callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.ControlModels;
using BradaRa.Client.ViewModels.Popups;
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Common.SourceData;
using BradaRa.Common.ReferentialData;

#nullable enable

namespace BradaRa.Client.ViewModels;

public sealed class GalleryViewModel : BaseViewModel
{
    /// <summary>
    /// Label and count pairs for the totals display: the overall total first, the unique target
    /// count second, then one row per catalog as returned by the source.
    /// </summary>
    private List<Tuple<string, Int64>>? _totals;
    /// <summary>
    /// The criteria read by both queries: target name and the IDs of catalog, target type,
    /// constellation and season, with null references passed as null IDs.
    /// </summary>
    private FilterDataModel? _filter;
    private FilterControlModel? _filterControl;
    private PaginationControlModel? _pagination;
    /// <summary>
    /// The result whose night is being chosen; it is kept here because the popup's answer only
    /// arrives later in PopupNightClose.
    /// </summary>
    private SourceResultDataModel? _saveSelection;
    /// <summary>
    /// Results of the current page grouped by catalog; this class owns and disposes the entries
    /// before each reload.
    /// </summary>
    private List<GalleryCatalogDataModel>? _catalogs;

    private RelayCommand? _backCommand;
    private RelayCommand? _addCommand;
    private RelayCommand<SourceResultDataModel>? _imageCommand;
    private RelayCommand<SourceResultDataModel>? _nightAssociationCommand;
    private RelayCommand<SourceResultDataModel>? _nightDissociationCommand;

    public ICommand AddCommand
    {
        get { return _addCommand!; }
    }

    public ICommand BackCommand
    {
        get { return _backCommand!; }
    }

    /// <summary>
    /// Notifies only when a different list instance is assigned, so LoadGalleryPage assigns a
    /// freshly built list rather than filling the existing one.
    /// </summary>
    public List<GalleryCatalogDataModel>? Catalogs
    {
        get { return _catalogs; }
        set
        {
            if (_catalogs != value)
            {
                _catalogs = value;
                OnPropertyChanged(nameof(Catalogs));
            }
        }
    }

    public FilterControlModel? Filter
    {
        get { return _filterControl; }
    }

    public ICommand ImageCommand
    {
        get { return _imageCommand!; }
    }

    public ICommand NightAssociationCommand
    {
        get { return _nightAssociationCommand!; }
    }

    public ICommand NightDissociationCommand
    {
        get { return _nightDissociationCommand!; }
    }

    public PaginationControlModel? Pagination
    {
        get { return _pagination; }
    }

    public List<Tuple<string, Int64>>? Totals
    {
        get { return _totals; }
        // Private setter: totals only change through RefreshTotals, which always hands over a new
        // list.
        private set
        {
            if(_totals != value)
            {
                _totals = value;
                OnPropertyChanged(nameof(Totals));
            }
        }
    }

    public GalleryViewModel() : base()
    {
        // The five Active flags are switched off here; the queries in this class only pass name,
        // catalog, type, constellation and season.
        _filter = new FilterDataModel();
        _filter.ActiveDate = false;
        _filter.ActiveMagnitude = false;
        _filter.ActiveQuadrant = false;
        _filter.ActiveSite = false;
        _filter.ActiveEquipment = false;

        // The filter control edits this same _filter instance, so its changes are seen by
        // InitFilter and LoadGalleryPage without copying.
        _filterControl = new FilterControlModel(_filter, Key.Z);

        _pagination = new PaginationControlModel();
        _catalogs = new List<GalleryCatalogDataModel>();

        // Adds to the _keyStates list, which must already exist when base() returns; Z runs the
        // filter control's FilterCommand.
        _keyStates.Add(new KeyState(Key.Z, _filterControl.FilterCommand));
    }

    /// <summary>
    /// Disposes every model this view owns and nulls each field, so a second call skips them; each
    /// catalog group is disposed before the list is cleared.
    /// </summary>
    protected override void OnDispose()
    {
        if (_filter != null)
        {
            _filter.Dispose();
            _filter = null;
        }

        if (_filterControl != null)
        {
            _filterControl.Dispose();
            _filterControl = null;
        }

        if (_pagination != null)
        {
            _pagination.Dispose();
            _pagination = null;
        }

        if (_saveSelection != null)
        {
            _saveSelection.Dispose();
            _saveSelection = null;
        }

        if (_catalogs != null)
        {
            foreach (GalleryCatalogDataModel item in _catalogs)
            {
                item.Dispose();
            }

            _catalogs.Clear();
            _catalogs = null;
        }
    }

    /// <summary>
    /// The command getters dereference these fields with !, so they must not be read before this
    /// method has run.
    /// </summary>
    protected override void OnInitializeCommand()
    {
        _addCommand = new RelayCommand(OnAddCommandExecute);
        _backCommand = new RelayCommand(OnBackCommandExecute);
        _imageCommand = new RelayCommand<SourceResultDataModel>(OnImageCommandExecute);
        _nightAssociationCommand = new RelayCommand<SourceResultDataModel>(OnNightAssociationCommandExecute);
        _nightDissociationCommand = new RelayCommand<SourceResultDataModel>(OnNightDissociationCommandExecute);
    }

    /// <summary>
    /// Builds a new shortcut list: Escape goes back home and F1 opens the add popup.
    /// </summary>
    protected override void OnInitializeKeyStates()
    {
        _keyStates = new List<KeyState>();
        _keyStates.Add(new KeyState(Key.Escape, _backCommand!));
        _keyStates.Add(new KeyState(Key.F1, _addCommand!));
    }

    /// <summary>
    /// Totals are refreshed before the filter count; LoadingEnd sits in finally, so the loading
    /// indicator is released even when a query throws.
    /// </summary>
    protected override void OnLoadedCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.LoadingStart();
            RefreshTotals();
            InitFilter();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
        finally
        {
            MainViewModel.Instance.LoadingEnd();
        }
    }

    /// <summary>
    /// "PageChanged" expects a boxed Int64 page number; any other message makes the cast throw, and
    /// the error is then shown. "ResultDeleted" also recomputes totals before recounting.
    /// </summary>
    protected override void OnSignal(String id, Object? message)
    {
        try
        {
            if(id == "PageChanged")
            {
                LoadGalleryPage((Int64)message!);
            }
            else if (id == "FilterChanged" || 
                     id == "ResultDeleted")
            {
                if (id == "ResultDeleted")
                    RefreshTotals();
                InitFilter();
            }
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Counts the results matching the same five criteria that LoadGalleryPage uses, then hands
    /// that count and the gallery page size from settings to the pagination.
    /// </summary>
    private void InitFilter()
    {
        // Récupération du nombre de résultats
        Int64 count = MainViewModel.Instance.Source.Commands.ResultCountFilter(
            _filter!.TargetName,
            _filter.Catalog?.ID,
            _filter.TargetType?.ID,
            _filter.Constellation?.ID,
            _filter.Season?.ID);

        // Initialisation de la pagination
        _pagination!.SetPagination(count, MainViewModel.Instance.Settings.PageGallery);
    }

    /// <summary>
    /// Disposes and clears the displayed groups and queries one page with the current criteria. It
    /// looks up each result's target, groups the result under that target's catalog ID, sorts the
    /// groups and publishes the new list. For example, results A (M), B (NGC), C (M) give two
    /// groups: M holding A then C, and NGC holding B.
    /// </summary>
    private void LoadGalleryPage(Int64 page)
    {
        try
        {
            MainViewModel.Instance.LoadingStart();

            // Vidage de la liste en cours d'affichage
            if (Catalogs != null)
            {
                foreach (GalleryCatalogDataModel catalog in Catalogs)
                {
                    catalog.Dispose();
                }

                Catalogs.Clear();
            }

            // Création d'une liste temporaire pour le chargement
            List<GalleryCatalogDataModel> catalogs = new List<GalleryCatalogDataModel>();

            // Récupération des résultats de la page
            List<DataResult> results = MainViewModel.Instance.Source.Commands.ResultListPageFilter(
                page,
                MainViewModel.Instance.Settings.PageGallery,
                _filter!.TargetName,
                _filter.Catalog?.ID,
                _filter.TargetType?.ID,
                _filter.Constellation?.ID,
                _filter.Season?.ID);

            // Affichage des résultats
            foreach (DataResult result in results)
            {
                // One referential lookup per result, needed because the result only carries its
                // target reference and the grouping key is the target's catalog.
                DataRefTarget target = MainViewModel.Instance.Referential.Commands.TargetDetail(result.Target);

                // Recherche s'il existe déjà un catalog pour cette cible
                GalleryCatalogDataModel? catalog = catalogs.Where(p => p.Catalog!.ID == target.Catalog!.ID!).FirstOrDefault();

                // Si non, ajout d'un catalog sinon récupéraiton de celui-ci
                if (catalog == null)
                {
                    catalog = new GalleryCatalogDataModel(target.Catalog!);
                    catalogs.Add(catalog);
                }

                // Within a group, results keep the order in which the page query returned them.
                catalog.Items.Add(new SourceResultDataModel(result));
            }

            // Tri des catalogues
            catalogs.Sort();

            // Modification de la liste visible
            Catalogs = catalogs;
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
        finally
        {
            MainViewModel.Instance.LoadingEnd();
        }
    }

    /// <summary>
    /// When the add popup closes, PopupGalleryAddClose decides whether totals and pagination need
    /// recomputing.
    /// </summary>
    private void OnAddCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.PopupOpen<GalleryAddPopupViewModel>(PopupGalleryAddClose);
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Navigating back replaces the main content with a new home view model.
    /// </summary>
    private void OnBackCommandExecute(Object? parameter)
    {
        try
        {
            MainViewModel.Instance.Content = new HomeViewModel();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Flattens every result of the current page, in group order, into one list so the viewer can
    /// cycle through them starting at the clicked result.
    /// </summary>
    private void OnImageCommandExecute(SourceResultDataModel? parameter)
    {
        try
        {
            // Liste de tous les résultats
            List<IImageViewer> list = new List<IImageViewer>();
            foreach (GalleryCatalogDataModel catalog in _catalogs!)
            {
                list.AddRange(catalog.Items);
            }

            // Liste pour le cycle du viewer
            ImageViewerDataModel gallery = new ImageViewerDataModel(list, parameter!);

            // Ouverture du viewer
            MainViewModel.Instance.PopupOpen<ImageViewerPopupViewModel>(null, gallery);
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// A null parameter is ignored. The popup receives the result's target ID, and the selection is
    /// saved for the close callback.
    /// </summary>
    private void OnNightAssociationCommandExecute(SourceResultDataModel? parameter)
    {
        try
        {
            if (parameter == null)
            {
                return;
            }

            _saveSelection = parameter;
            MainViewModel.Instance.PopupOpen<FindNightPopupViewModel>(PopupNightClose, parameter.Target!.ID!);
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Clears the night through the Edit, Modify, Apply sequence on the result model.
    /// </summary>
    private void OnNightDissociationCommandExecute(SourceResultDataModel? parameter)
    {
        try
        {
            if (parameter == null)
            {
                return;
            }

            parameter.Edit();
            parameter.Modify!.Night = null;
            parameter.Apply();
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Totals and pagination are recomputed only when the popup reports a positive result.
    /// </summary>
    private void PopupGalleryAddClose(PopupViewModel popup)
    {
        try
        {
            if (popup.Result)
            {
                RefreshTotals();
                InitFilter();
            }
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Applies the chosen night to the saved result and forgets it. The "Night" value is read with
    /// as, so a value of another type sets Night to null. On a negative result nothing changes.
    /// </summary>
    private void PopupNightClose(PopupViewModel popup)
    {
        try
        {
            if (popup.Result && _saveSelection != null)
            {
                _saveSelection.Edit();
                _saveSelection.Modify!.Night = popup.Values["Night"] as SourceNightDataModel;
                _saveSelection.Apply();
                _saveSelection = null;
            }
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex);
        }
    }

    /// <summary>
    /// Sums the per-catalog counts and inserts two leading rows. For example, [("M",3),("NGC",5)]
    /// becomes [("Cliché(s)",8),("Cible unique",u),("M",3),("NGC",5)], where u comes from
    /// ResultCountUnique.
    /// </summary>
    private void RefreshTotals()
    {
        List<Tuple<String, Int64>> totals = MainViewModel.Instance.Source.Commands.ResultCountByCatalog();

        Int64 total = 0;
        foreach(Tuple<String, Int64>tuple in totals)
        {
            total += tuple.Item2;
        }

        totals.Insert(0, new Tuple<String, Int64>("Cliché(s)", total));
        
        totals.Insert(1, new Tuple<String, Int64>("Cible unique", MainViewModel.Instance.Source.Commands.ResultCountUnique()));

        Totals = totals;
    }
}
