/*
 * Edits a search filter in a popup, offering choice lists only for the criteria the filter marks
 * active. The constructor loads each active reference list from the data source. It then remaps
 * the filter's committed selections, calls Edit and remaps the working copy, so both refer to
 * instances from these lists. Clear buttons blank single criteria in the working copy. Validate
 * applies the filter and broadcasts a FilterChanged signal carrying it, and Cancel discards the
 * changes. Disposal releases every loaded list item but not the filter itself.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.References;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;
using BradaRa.Common.SourceData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class SearchPopupViewModel : PopupViewModel
    {
        #region Fields

        /// <summary>
        /// Filter supplied by the caller; this popup does not dispose it and only drops the
        /// reference in OnDispose.
        /// </summary>
        private FilterDataModel _filter;
        /// <summary>
        /// These lists are created once in the constructor and stay empty for criteria the filter
        /// does not mark active.
        /// </summary>
        private readonly List<ReferenceCatalogDataModel> _catalogs;
        private readonly List<ReferenceConstellationDataModel> _constellations;
        private readonly List<ReferenceQuadrantDataModel> _quadrants;
        private readonly List<ReferenceSeasonDataModel> _seasons;
        private readonly List<ReferenceTypeDataModel> _types;
        private readonly List<SourceSiteDataModel> _sites;
        private readonly List<SourceEquipmentDataModel> _equipments;
        private RelayCommand<string> _clearCommand;

        #endregion

        #region Properties

        public List<ReferenceCatalogDataModel> Catalogs
        {
            get => _catalogs;
        }

        public List<ReferenceConstellationDataModel> Constellations
        {
            get => _constellations;
        }

        public ICommand ClearCommand
        {
            get => _clearCommand;
        }

        public List<SourceEquipmentDataModel> Equipments
        {
            get => _equipments;
        }

        public FilterDataModel Filter
        {
            get => _filter;
        }

        public List<ReferenceQuadrantDataModel> Quadrants
        {
            get => _quadrants;
        }

        public List<ReferenceSeasonDataModel> Seasons
        {
            get => _seasons;
        }

        public List<SourceSiteDataModel> Sites
        {
            get => _sites;
        }

        public List<ReferenceTypeDataModel> Types
        {
            get => _types;
        }

        #endregion

        #region Constructors

        public SearchPopupViewModel(FilterDataModel filter)
        {
            _filter = filter;
            _catalogs = new List<ReferenceCatalogDataModel>();
            _constellations = new List<ReferenceConstellationDataModel>();
            _quadrants = new List<ReferenceQuadrantDataModel>();
            _seasons = new List<ReferenceSeasonDataModel>();
            _types = new List<ReferenceTypeDataModel>();
            _sites = new List<SourceSiteDataModel>();
            _equipments = new List<SourceEquipmentDataModel>();

            // Each list is filled only when its criterion is active. For example, with
            // ActiveSeason false, Seasons stays empty and ReferentialSeasonList is never called.
            if (_filter.ActiveCatalog)
            {
                foreach (DataRefCatalog row in MainViewModel.Instance.Source.Commands.ReferentialCatalogList())
                {
                    _catalogs.Add(new ReferenceCatalogDataModel(row));
                }
            }

            if (_filter.ActiveConstellation)
            {
                foreach (DataRefConstellation row in MainViewModel.Instance.Source.Commands.ReferentialConstellationList())
                {
                    _constellations.Add(new ReferenceConstellationDataModel(row));
                }
            }

            if (_filter.ActiveQuadrant)
            {
                foreach (DataRefQuadrant row in MainViewModel.Instance.Source.Commands.ReferentialQuadrantList())
                {
                    _quadrants.Add(new ReferenceQuadrantDataModel(row));
                }
            }

            if (_filter.ActiveSeason)
            {
                foreach (DataRefSeason row in MainViewModel.Instance.Source.Commands.ReferentialSeasonList())
                {
                    _seasons.Add(new ReferenceSeasonDataModel(row));
                }
            }

            if (_filter.ActiveTargetType)
            {
                foreach (DataRefType row in MainViewModel.Instance.Source.Commands.ReferentialTypeList())
                {
                    _types.Add(new ReferenceTypeDataModel(row));
                }
            }

            if (_filter.ActiveSite)
            {
                foreach (DataSite row in MainViewModel.Instance.Source.Commands.SiteList())
                {
                    _sites.Add(new SourceSiteDataModel(row));
                }
            }

            if (_filter.ActiveEquipment)
            {
                foreach (DataEquipment row in MainViewModel.Instance.Source.Commands.EquipmentList())
                {
                    _equipments.Add(new SourceEquipmentDataModel(row));
                }
            }

            // Remapping runs on the committed filter before Edit and on the working copy after it,
            // so both the committed values and the edited values point at entries of these lists.
            UpdateComboReference(_filter);
            _filter.Edit();
            UpdateComboReference(_filter.Modify);
        }

        #endregion

        #region Overrides

        protected override void OnDispose()
        {
            // The filter belongs to the caller, so only the reference is dropped; the list items
            // were created by this popup and are disposed here.
            _filter = null;

            if (_catalogs != null)
            {
                foreach (ReferenceCatalogDataModel item in _catalogs)
                {
                    item.Dispose();
                }
                _catalogs.Clear();
            }

            if (_constellations != null)
            {
                foreach (ReferenceConstellationDataModel item in _constellations)
                {
                    item.Dispose();
                }
                _constellations.Clear();
            }

            if (_quadrants != null)
            {
                foreach (ReferenceQuadrantDataModel item in _quadrants)
                {
                    item.Dispose();
                }
                _quadrants.Clear();
            }

            if (_seasons != null)
            {
                foreach (ReferenceSeasonDataModel item in _seasons)
                {
                    item.Dispose();
                }
                _seasons.Clear();
            }

            if (_types != null)
            {
                foreach (ReferenceTypeDataModel item in _types)
                {
                    item.Dispose();
                }
                _types.Clear();
            }

            if (_sites != null)
            {
                foreach (SourceSiteDataModel item in _sites)
                {
                    item.Dispose();
                }
                _sites.Clear();
            }

            if (_equipments != null)
            {
                foreach (SourceEquipmentDataModel item in _equipments)
                {
                    item.Dispose();
                }
                _equipments.Clear();
            }
        }

        protected override void OnCancelCommandExecute(object parameter)
        {
            try
            {
                _filter.Discard();
                Close(false);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        protected override void OnInitializeCommand()
        {
            _clearCommand = new RelayCommand<string>(OnClearCommandExecute);
        }

        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(System.Windows.Input.Key.Enter, ValidateCommand));
            _keyStates.Add(new KeyState(System.Windows.Input.Key.Escape, CancelCommand));
        }

        protected override void OnValidateCommandExecute(object parameter)
        {
            try
            {
                // Blank target names are normalised after Apply, on the committed values, so "   "
                // becomes null and FilterChanged receivers see either a real name or null.
                _filter.Apply();

                if (string.IsNullOrWhiteSpace(_filter.TargetName))
                {
                    _filter.TargetName = null;
                }

                // The signal carries the filter object itself, so receivers read its committed
                // values directly.
                SignalManager.SendSignal("FilterChanged", _filter);
                Close(true);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces each selected reference of the given filter with the list entry that has the
        /// same ID, so a selector bound to these lists can match it by reference. An ID missing
        /// from the list yields null. The Active flags are read from _filter, the model the lists
        /// were loaded for, so the same criteria are remapped for the committed filter and for its
        /// working copy, and inactive criteria are left untouched.
        /// </summary>
        private void UpdateComboReference(FilterDataModel filter)
        {
            if (_filter.ActiveCatalog && filter.Catalog != null)
            {
                filter.Catalog = _catalogs.Where(p => p.ID == filter.Catalog.ID).FirstOrDefault();
            }

            if (_filter.ActiveConstellation && filter.Constellation != null)
            {
                filter.Constellation = _constellations.Where(p => p.ID == filter.Constellation.ID).FirstOrDefault();
            }

            if (_filter.ActiveQuadrant && filter.Quadrant != null)
            {
                filter.Quadrant = _quadrants.Where(p => p.ID == filter.Quadrant.ID).FirstOrDefault();
            }

            if (_filter.ActiveSeason && filter.Season != null)
            {
                filter.Season = _seasons.Where(p => p.ID == filter.Season.ID).FirstOrDefault();
            }

            if (_filter.ActiveTargetType && filter.TargetType != null)
            {
                filter.TargetType = _types.Where(p => p.ID == filter.TargetType.ID).FirstOrDefault();
            }

            if (_filter.ActiveSite && filter.Site != null)
            {
                filter.Site = _sites.Where(p => p.ID == filter.Site.ID).FirstOrDefault();
            }

            if (_filter.ActiveEquipment && filter.Equipment != null)
            {
                filter.Equipment = _equipments.Where(p => p.ID == filter.Equipment.ID).FirstOrDefault();
            }
        }

        /// <summary>
        /// The parameter names a criterion from the view, and only the working copy is cleared, so
        /// nothing is committed until Validate applies it. A name that matches no case changes
        /// nothing.
        /// </summary>
        private void OnClearCommandExecute(string parameter)
        {
            try
            {
                switch (parameter)
                {
                    case "target":
                        _filter.Modify.TargetName = null;
                        break;
                    // "night" clears both ends of the date range, as "magnitude" does for the
                    // magnitude range.
                    case "night":
                        _filter.Modify.DateMin = null;
                        _filter.Modify.DateMax = null;
                        break;
                    case "magnitude":
                        _filter.Modify.MagnitudeMin = null;
                        _filter.Modify.MagnitudeMax = null;
                        break;
                    case "catalog":
                        _filter.Modify.Catalog = null;
                        break;
                    case "type":
                        _filter.Modify.TargetType = null;
                        break;
                    case "constellation":
                        _filter.Modify.Constellation = null;
                        break;
                    case "quadrant":
                        _filter.Modify.Quadrant = null;
                        break;
                    case "season":
                        _filter.Modify.Season = null;
                        break;
                    case "site":
                        _filter.Modify.Site = null;
                        break;
                    case "equipment":
                        _filter.Modify.Equipment = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion
    }
}
