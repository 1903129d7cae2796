/*
 * Hosts the search bar: it wires a filter model and a pagination model to their sub-controls and
 * reacts to named signals by navigating to the Night page or by asking NightSourceManager for a
 * page of results. A search goes out through NightSourceManager.Instance.Search, the
 * "SearchResult" signal feeds the totals back into the pagination model, and the pagination
 * model's "PageChanged" signal requests the chosen page. Every branch reads or resets the same
 * _paginationControlModel, which holds both the current page and the MaxPage value passed to
 * Search.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Canvas;
using BradaRa.Client.DataModels.Canvas.Core;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.ControlModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace BradaRa.Client.Controls
{
    public partial class SearchControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Built over MainViewModel.Instance.Filter with no shortcut key.
        /// </summary>
        private FilterControlModel _filterControlModel;
        /// <summary>
        /// Holds the current page and the page count that the signal handlers read and reset.
        /// </summary>
        private PaginationControlModel _paginationControlModel;

        #endregion

        #region Constructors

        public SearchControl()
        {
            _filterControlModel = new FilterControlModel(MainViewModel.Instance.Filter, null);
            _paginationControlModel = new PaginationControlModel();

            // The models are created before InitializeComponent, but the PART_ elements get their
            // DataContext only after it, because InitializeComponent is what assigns those named
            // fields.
            InitializeComponent();

            DataContext = MainViewModel.Instance;

            PART_FilterControl.DataContext = _filterControlModel;
            PART_PaginationControl.DataContext = _paginationControlModel;

            // PART_SizingPages receives the enum value SettingPageTypes.Night itself as its
            // DataContext, through a one-way binding to that constant.
            Binding bindingSizingPages = new Binding();
            bindingSizingPages.Source = SettingPageTypes.Night;
            bindingSizingPages.Mode = BindingMode.OneWay;
            PART_SizingPages.SetBinding(DataContextProperty, bindingSizingPages);

            Signal = OnSignal;
        }

        #endregion

        #region Methods

        private void OnSignal(string id, object message)
        {
            // A positive page number in the message is used as is, while a null message or a value
            // of zero or less falls back to page 1. A non-numeric message makes long.Parse throw,
            // and the error is reported through ShowError.
            if (id == "Search")
            {
                // Only this branch is serialized on the control instance; the other signals run
                // without the lock.
                lock (this)
                {
                    try
                    {
                        long page = -1;

                        if (message != null)
                        {
                            page = long.Parse(message.ToString());
                        }

                        if (page > 0)
                        {
                            // Every Night navigation is preceded by a switch to Pages.None, so
                            // Night is entered from None even when it is the page already shown.
                            MainViewModel.Instance.Navigate(Pages.None);
                            MainViewModel.Instance.Navigate(Pages.Night, new object[] { page });
                        }
                        else
                        {
                            MainViewModel.Instance.Navigate(Pages.None);
                            MainViewModel.Instance.Navigate(Pages.Night, new object[] { 1 });
                        }
                    }
                    catch (Exception ex)
                    {
                        CoreMVVM.ShowError(ex);
                    }
                }
            }
            else if (id == "FilterChanged")
            {
                try
                {
                    switch (MainViewModel.Instance.Page)
                    {
                        case Pages.Night:

                            // Resets the pager to page 1 and reruns the search from the first
                            // page; nothing happens unless the Night page is the one displayed.
                            _paginationControlModel.Page = 1;
                            NightSourceManager.Instance.Search(1, _paginationControlModel.MaxPage);

                            break;
                    }
                }
                catch (Exception ex)
                {
                    CoreMVVM.ShowError(ex);
                }
            }
            else if (id == "SearchResult")
            {
                try
                {
                    // For example, TotalSource 45 with PageMax 20 gives the pager 3 pages, because
                    // 45 / 20 is rounded up.
                    _paginationControlModel.SetPagination(NightSourceManager.Instance.TotalSource, NightSourceManager.Instance.PageMax);
                }
                catch (Exception ex)
                {
                    CoreMVVM.ShowError(ex);
                }
            }
            else if (id == "PageChanged")
            {
                try
                {
                    // Falls back to page 1 when the signal carries no message.
                    long page = 1;
                    if (message != null)
                    {
                        page = long.Parse(message.ToString());
                    }

                    switch (MainViewModel.Instance.Page)
                    {
                        case Pages.Night:

                            NightSourceManager.Instance.Search(page, _paginationControlModel.MaxPage);

                            break;
                    }
                }
                catch (Exception ex)
                {
                    CoreMVVM.ShowError(ex);
                }
            }
            else if (id == "ChangePageSizing")
            {
                try
                {
                    switch (MainViewModel.Instance.Page)
                    {
                        case Pages.Night:

                            // A page-size change restarts at page 1, the same way a filter change
                            // does.
                            _paginationControlModel.Page = 1;
                            NightSourceManager.Instance.Search(1, _paginationControlModel.MaxPage);

                            break;
                    }
                }
                catch (Exception ex)
                {
                    CoreMVVM.ShowError(ex);
                }
            }
        }

        #endregion
    }
}
