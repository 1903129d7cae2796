/*
 * Presents a search filter over a FilterData object with an edit/apply/discard cycle. Plain values
 * (dates, magnitudes, target name) are read and written straight on the wrapped data. Reference
 * values (type, season, catalog, quadrant, constellation, site, equipment) live in wrapper models
 * and are written back only when GetData runs. Edit creates a second FilterDataModel over a clone
 * in Modify; the UI changes that copy, and Apply adopts it while Discard drops it. The Active*
 * flags are held only in this model, start true and are not part of FilterData.
 */
using BradaRa.Client.DataModels.References;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;
using System;

namespace BradaRa.Client.DataModels
{
    public sealed class FilterDataModel : BaseDataModel<FilterData>
    {

		#region Membres privés

		/// <summary>
		/// The Active* flags are not stored in FilterData, so they are neither returned by GetData
		/// nor carried over by Apply.
		/// </summary>
		private bool _activeTargetName;
		private bool _activeTargetType;
		private bool _activeQuadrant;
		private bool _activeSeason;
		private bool _activeMagnitude;
		private bool _activeDate;
		private bool _activeConstellation;
		private		 bool _activeCatalog;
		private bool _activeSite;
		private bool _activeEquipment;
		/// <summary>
		/// Working copy while an edit is in progress; null otherwise. Only Edit creates it, and
		/// Apply and Discard clear it.
		/// </summary>
		private FilterDataModel _modify;

		/// <summary>
		/// These wrappers are the live values of the reference criteria. The matching fields on
		/// _data can be stale until GetData copies these back.
		/// </summary>
		private ReferenceTypeDataModel _targetType;
		private ReferenceSeasonDataModel _season;
		private ReferenceCatalogDataModel _catalog;
		private ReferenceQuadrantDataModel _quadrant;
		private ReferenceConstellationDataModel _constellation;
		private SourceEquipmentDataModel _equipment;
		private SourceSiteDataModel _site;

        #endregion

        #region Propriétés

        public bool ActiveCatalog
        {
            get { return _activeCatalog; }
            set
            {
                if (_activeCatalog != value)
                {
                    _activeCatalog = value;
                    OnPropertyChanged(nameof(ActiveCatalog));
                }
            }
        }

        public bool ActiveConstellation
        {
            get { return _activeConstellation; }
            set
            {
                if (_activeConstellation != value)
                {
                    _activeConstellation = value;
                    OnPropertyChanged(nameof(ActiveConstellation));
                }
            }
        }

        public bool ActiveDate
        {
            get { return _activeDate; }
            set
            {
                if (_activeDate != value)
                {
                    _activeDate = value;
                    OnPropertyChanged(nameof(ActiveDate));
                }
            }
        }

        public bool ActiveEquipment
        {
            get { return _activeEquipment; }
            set
            {
                if (_activeEquipment != value)
                {
                    _activeEquipment = value;
                    OnPropertyChanged(nameof(ActiveEquipment));
                }
            }
        }

		public bool ActiveMagnitude
        {
            get { return _activeMagnitude; }
            set
            {
                if (_activeMagnitude != value)
                {
                    _activeMagnitude = value;
                    OnPropertyChanged(nameof(ActiveMagnitude));
                }
            }
        }

        public bool ActiveQuadrant
        {
            get { return _activeQuadrant; }
            set
            {
                if (_activeQuadrant != value)
                {
                    _activeQuadrant = value;
                    OnPropertyChanged(nameof(ActiveQuadrant));
                }
            }
        }

        public bool ActiveSeason
        {
            get { return _activeSeason; }
            set
            {
                if (_activeSeason != value)
                {
                    _activeSeason = value;
                    OnPropertyChanged(nameof(ActiveSeason));
                }
            }
        }

        public bool ActiveSite
        {
            get { return _activeSite; }
            set
            {
                if (_activeSite != value)
                {
                    _activeSite = value;
                    OnPropertyChanged(nameof(ActiveSite));
                }
            }
        }

        public bool ActiveTargetName
        {
            get { return _activeTargetName; }
            set
            {
                if (_activeTargetName != value)
                {
                    _activeTargetName = value;
                    OnPropertyChanged(nameof(ActiveTargetName));
                }
            }
        }

        public bool ActiveTargetType
        {
            get { return _activeTargetType; }
            set
            {
                if (_activeTargetType != value)
                {
                    _activeTargetType = value;
                    OnPropertyChanged(nameof(ActiveTargetType));
                }
            }
        }

        public ReferenceCatalogDataModel Catalog
        {
            get { return _catalog; }
            set
            {
                if (_catalog != value)
                {
                    _catalog = value;
                    OnPropertyChanged(nameof(Catalog));
                }
            }
        }

        public ReferenceConstellationDataModel Constellation
        {
            get { return _constellation; }
            set
            {
                if (_constellation != value)
                {
                    _constellation = value;
                    OnPropertyChanged(nameof(Constellation));
                }
            }
        }

        /// <summary>
        /// Unlike the reference properties, the date and magnitude bounds and the target name go
        /// straight to the wrapped FilterData, so they are current without GetData.
        /// </summary>
        public DateTime? DateMax
        {
            get { return _data.DateMax; }
            set
            {
                if (_data.DateMax != value)
                {
                    _data.DateMax = value;
                    OnPropertyChanged(nameof(DateMax));
                }
            }
        }

        public DateTime? DateMin
        {
            get { return _data.DateMin; }
            set
            {
                if (_data.DateMin != value)
                {
                    _data.DateMin = value;
                    OnPropertyChanged(nameof(DateMin));
                }
            }
        }

        public SourceEquipmentDataModel Equipment
        {
            get { return _equipment; }
            set
            {
                if (_equipment != value)
                {
                    _equipment = value;
                    OnPropertyChanged(nameof(Equipment));
                }
            }
        }

        public double? MagnitudeMax
        {
            get { return _data.MagnitudeMax; }
            set
            {
                if (_data.MagnitudeMax != value)
                {
                    _data.MagnitudeMax = value;
                    OnPropertyChanged(nameof(MagnitudeMax));
                }
            }
        }

        public double? MagnitudeMin
        {
            get { return _data.MagnitudeMin; }
            set
            {
                if (_data.MagnitudeMin != value)
                {
                    _data.MagnitudeMin = value;
                    OnPropertyChanged(nameof(MagnitudeMin));
                }
            }
        }

        /// <summary>
        /// The setter is private, so callers can only change this through Edit, Apply and Discard,
        /// which keeps the notification for Modify consistent.
        /// </summary>
        public FilterDataModel Modify
        {
            get { return _modify; }
            private set
            {
                if (_modify != value)
                {
                    _modify = value;
                    OnPropertyChanged(nameof(Modify));
                }
            }
        }

        public ReferenceQuadrantDataModel Quadrant
        {
            get { return _quadrant; }
            set
            {
                if (_quadrant != value)
                {
                    _quadrant = value;
                    OnPropertyChanged(nameof(Quadrant));
                }
            }
        }

        public ReferenceSeasonDataModel Season
        {
            get { return _season; }
            set
            {
                if (_season != value)
                {
                    _season = value;
                    OnPropertyChanged(nameof(Season));
                }
            }
        }

        public SourceSiteDataModel Site
        {
            get { return _site; }
            set
            {
                if (_site != value)
                {
                    _site = value;
                    OnPropertyChanged("Site");
                }
            }
        }

        public string TargetName
        {
            get { return _data.TargetName; }
            set
            {
                if (_data.TargetName != value)
                {
                    _data.TargetName = value;
                    OnPropertyChanged(nameof(TargetName));
                }
            }
        }

        public ReferenceTypeDataModel TargetType
        {
            get { return _targetType; }
            set
            {
                if (_targetType != value)
                {
                    _targetType = value;
                    OnPropertyChanged(nameof(TargetType));
                }
            }
        }

        #endregion

        #region Constructeurs 

        /// <summary>
        /// Starts from an empty FilterData with every criterion switch on and no reference criteria
        /// set.
        /// </summary>
        public FilterDataModel()
            : base(new FilterData())
        {
            _modify = null;
            _activeCatalog = true;
            _activeConstellation = true;
            _activeDate = true;
            _activeMagnitude = true;
            _activeQuadrant = true;
            _activeSeason = true;
            _activeTargetName = true;
            _activeTargetType = true;
            _activeSite = true;
            _activeEquipment = true;
        }

        /// <summary>
        /// Wraps existing filter data, creating a wrapper for each reference value present. A null
        /// reference leaves its wrapper null, which GetData later writes back as null.
        /// </summary>
        public FilterDataModel(FilterData data)
            : base(data)
        {
            _modify = null;
            _activeCatalog = true;
            _activeConstellation = true;
            _activeDate = true;
            _activeMagnitude = true;
            _activeQuadrant = true;
            _activeSeason = true;
            _activeTargetName = true;
            _activeTargetType = true;
            _activeSite = true;
            _activeEquipment = true;
            if (data.TargetType != null)
                _targetType = new ReferenceTypeDataModel(data.TargetType);
            if (data.Season != null)
                _season = new ReferenceSeasonDataModel(data.Season);
            if (data.Catalog != null)
                _catalog = new ReferenceCatalogDataModel(data.Catalog);
            if (data.Quadrant != null)
                _quadrant = new ReferenceQuadrantDataModel(data.Quadrant);
            // The data member is spelled Constallation while the wrapper property is
            // Constellation. The two are linked here and in GetData.
            if (data.Constallation != null)
                _constellation = new ReferenceConstellationDataModel(data.Constallation);
            if (data.Site != null)
                _site = new SourceSiteDataModel(data.Site);
            if (data.Equipment != null)
                _equipment = new SourceEquipmentDataModel(data.Equipment);
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Commits an edit. The copy's GetData first syncs its reference wrappers into its own
        /// data, which then replaces this model's data. The copy's wrappers are taken over as they
        /// are. Without a pending edit the call does nothing.
        /// </summary>
        public void Apply()
        {
            if (_modify == null)
                return;

            _data = _modify.GetData();

            _constellation = _modify.Constellation;
            _catalog = _modify.Catalog;
            _quadrant = _modify.Quadrant;
            _season = _modify.Season;
            _targetType = _modify.TargetType;
            _site = _modify.Site;
            _equipment = _modify.Equipment;

            // Modify is cleared through the property so listeners see the edit end. The change
            // events below cover values whose backing fields were assigned directly and so raised
            // nothing.
            Modify = null;

			OnPropertyChanged("Catalog");
			OnPropertyChanged("Constellation");
			OnPropertyChanged("DateMax");
			OnPropertyChanged("DateMin");
			OnPropertyChanged("MagnitudeMax");
			OnPropertyChanged("MagnitudeMin");
			OnPropertyChanged("Quadrant");
			OnPropertyChanged("Season");
			OnPropertyChanged("TargetName");
			OnPropertyChanged("TargetType");
			OnPropertyChanged("Site");
			OnPropertyChanged("Equipment");
		}

        /// <summary>
        /// Drops the working copy. Neither _data nor the wrappers were touched during the edit, so
        /// nothing needs rolling back.
        /// </summary>
        public void Discard()
        {
            Modify = null;
        }

        /// <summary>
        /// A second Edit while one is pending keeps the existing copy, so its unapplied changes are
        /// not lost. The copy is built from a clone of _data, and its constructor makes fresh
        /// wrappers from the clone's references.
        /// </summary>
        public void Edit()
        {
            if (_modify != null)
                return;

            Modify = new FilterDataModel(_data.Clone());
        }

        /// <summary>
        /// Copies the reference wrappers back into the wrapped data and returns that same object.
        /// It is the point where _data becomes complete.
        /// </summary>
        public override FilterData GetData()
        {
            // Clearing every reference first means a criterion whose wrapper was set to null ends
            // up null in the data too. For example, if Season was cleared in the UI, _data.Season
            // is emptied here and not refilled.
            _data.Catalog = null;
            _data.TargetType = null;
            _data.Season = null;
            _data.Quadrant = null;
            _data.Constallation = null;
            _data.Site = null;
            _data.Equipment = null;

            if (_constellation != null)
                _data.Constallation = _constellation.GetData();

            if (_catalog != null)
                _data.Catalog = _catalog.GetData();

            if (_targetType != null)
                _data.TargetType = _targetType.GetData();

            if (_season != null)
                _data.Season = _season.GetData();

            if (_quadrant != null)
                _data.Quadrant = _quadrant.GetData();

            if (_site != null)
                _data.Site = _site.GetData();

            if (_equipment != null)
                _data.Equipment = _equipment.GetData();

            return _data;
        }

        #endregion

    }
}
