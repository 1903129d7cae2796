/*
 * Shows the reference target collection one page at a time, grouped by catalog, with a totals list
 * above it. On load it fetches the totals and counts the targets that match the filter, so the
 * pagination model knows how many pages exist. A "PageChanged" signal carrying a page number then
 * loads that page's targets, and a "FilterChanged" signal recounts them. The image command opens a
 * viewer over every target on the current page, starting at the one clicked.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.References;
using BradaRa.Client.ViewModels.ControlModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
    public sealed class CollectionViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Each entry pairs a label with a count, and the first entry holds the overall target
        /// count.
        /// </summary>
        private List<Tuple<string, long>> _totals;
        /// <summary>
        /// The filter values are read on every count and page query, so they must stay in step with
        /// what the filter control edits.
        /// </summary>
        private FilterDataModel _filter;
        private FilterControlModel _filterControl;
        private PaginationControlModel _pagination;
        private List<CollectionCatalogDataModel> _catalogs;
        private RelayCommand _backCommand;
        private RelayCommand<ReferenceTargetDataModel> _imageCommand;

        #endregion

        #region Properties

        public ICommand BackCommand => _backCommand;

        public List<CollectionCatalogDataModel> Catalogs
        {
            get => _catalogs;
            set
            {
                if (_catalogs != value)
                {
                    _catalogs = value;
                    OnPropertyChanged(nameof(Catalogs));
                }
            }
        }

        public FilterControlModel Filter => _filterControl;

        public ICommand ImageCommand => _imageCommand;

        public PaginationControlModel Pagination => _pagination;

        public List<Tuple<string, long>> Totals
        {
            get => _totals;
            private set
            {
                if (_totals != value)
                {
                    _totals = value;
                    OnPropertyChanged(nameof(Totals));
                }
            }
        }

        #endregion

        #region Constructors

        public CollectionViewModel() : base()
        {
            // The date, quadrant, site and equipment criteria are switched off, which leaves only
            // the name, catalog, type, constellation, season and magnitude criteria in use.
            _filter = new FilterDataModel();
            _filter.ActiveDate = false;
            _filter.ActiveQuadrant = false;
            _filter.ActiveSite = false;
            _filter.ActiveEquipment = false;
            // Key.Z is given to the filter control and is also registered below as the shortcut
            // for its filter command.
            _filterControl = new FilterControlModel(_filter, Key.Z);
            _pagination = new PaginationControlModel();
            _catalogs = new List<CollectionCatalogDataModel>();
            // OnInitializeKeyStates replaces _keyStates with a new list, so this shortcut is kept
            // only if that method has already run before this line.
            _keyStates.Add(new KeyState(Key.Z, _filterControl.FilterCommand));
        }

        #endregion

        #region Methods

        protected override void OnDispose()
        {
            // Each catalog is disposed before the list is dropped, so nothing keeps the page's
            // items alive.
            if (_catalogs != null)
            {
                foreach (CollectionCatalogDataModel item in _catalogs)
                {
                    item.Dispose();
                }
                _catalogs.Clear();
                _catalogs = null;
            }
        }

        protected override void OnInitializeCommand()
        {
            _backCommand = new RelayCommand(OnBackCommandExecute);
            _imageCommand = new RelayCommand<ReferenceTargetDataModel>(OnImageCommandExecute);
        }

        /// <summary>
        /// Creates a fresh list rather than adding to the old one, which drops any shortcut
        /// registered earlier.
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(Key.Enter, _backCommand));
        }

        protected override void OnLoadedCommandExecute(object parameter)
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

        protected override void OnSignal(string id, object message)
        {
            try
            {
                // The message is cast straight to long, so a "PageChanged" signal must carry a
                // boxed long or the cast throws and the error is shown.
                if (id == "PageChanged")
                {
                    LoadCollectionPage((long)message);
                }
                else if (id == "FilterChanged")
                {
                    InitFilter();
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion

        #region Filter

        /// <summary>
        /// Recounts the matching targets and resets the pagination with that count and the
        /// configured page size, so a changed filter starts over from a new page range.
        /// </summary>
        private void InitFilter()
        {
            long count = MainViewModel.Instance.Source.Commands.ReferentialTargetCountFilter(_filter.TargetName, _filter.Catalog?.ID, _filter.TargetType?.ID, _filter.Constellation?.ID, _filter.Season?.ID, _filter.MagnitudeMin, _filter.MagnitudeMax);
            _pagination.SetPagination(count, MainViewModel.Instance.Settings.PageCollection);
        }

        /// <summary>
        /// Has its own error handling, so a failure here is shown here and does not reach
        /// OnSignal's handler.
        /// </summary>
        private void LoadCollectionPage(long page)
        {
            try
            {
                MainViewModel.Instance.LoadingStart();

                // The previous page's catalogs are disposed and cleared before the new query runs.
                if (Catalogs != null)
                {
                    foreach (CollectionCatalogDataModel item in Catalogs)
                    {
                        item.Dispose();
                    }
                    Catalogs.Clear();
                }

                List<CollectionCatalogDataModel> catalogs = new List<CollectionCatalogDataModel>();
                foreach (var result in MainViewModel.Instance.Source.Commands.ReferentialTargetListPageFilter(page, MainViewModel.Instance.Settings.PageCollection, _filter.TargetName, _filter.Catalog?.ID, _filter.TargetType?.ID, _filter.Constellation?.ID, _filter.Season?.ID, _filter.MagnitudeMin, _filter.MagnitudeMax))
                {
                    // Groups rows by catalog ID with a linear search, so rows from A, B, A give
                    // two groups: A with two items and B with one.
                    CollectionCatalogDataModel catalog = catalogs.Where(p => (p.Catalog.ID == result.Catalog.ID)).FirstOrDefault();
                    if (catalog == null)
                    {
                        catalog = new CollectionCatalogDataModel(result.Catalog);
                        catalogs.Add(catalog);
                    }
                    catalog.Items.Add(new ReferenceTargetDataModel(result));
                }

                // Sorts with the catalog model's own comparison, which fixes the display order
                // whatever order the rows arrived in.
                catalogs.Sort();

                // A new list instance is assigned, so the reference check in the setter passes and
                // the change is raised.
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

        #endregion

        #region Commands

        private void OnBackCommandExecute(object parameter)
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
        /// Flattens the items of every catalog, in catalog order, so the viewer can move across the
        /// whole page and not just one group.
        /// </summary>
        private void OnImageCommandExecute(ReferenceTargetDataModel parameter)
        {
            try
            {
                List<IImageViewer> items = new List<IImageViewer>();
                foreach (CollectionCatalogDataModel catalog in _catalogs)
                {
                    items.AddRange(catalog.Items);
                }
                ImageViewerDataModel model = new ImageViewerDataModel(items, parameter);
                MainViewModel.Instance.PopupOpen<ImageViewerPopupViewModel>(null, model);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void RefreshTotals()
        {
            List<Tuple<string, long>> totals = MainViewModel.Instance.Source.Commands.ReferentialTargetCountByCatalog();
            // The overall count goes in at index 0, ahead of the per-catalog counts.
            totals.Insert(0, new Tuple<string, long>("Cibles uniques", MainViewModel.Instance.Source.Commands.ReferentialTargetCount()));
            Totals = totals;
        }

        #endregion
    }
}
