/*
 * Wraps a site record for the sites grid and a map Location. It uses the same edit cycle as
 * results: Edit clones into Modify, Apply adds or updates through the source commands and adopts
 * the saved record, and Discard drops the copy. Position is computed from latitude and longitude,
 * so the coordinate setters also announce it. Selecting or deselecting a site sends a
 * SiteSelectionChanged signal.
 */
namespace BradaRa.Client.DataModels.Sources
{
    #region using

    using BradaRa.Client.ViewModels;
    using BradaRa.Client.ViewModels.Core;
    using BradaRa.Client.ViewModels.DataModels;
    using Microsoft.Maps.MapControl.WPF;

    #endregion

    public sealed class SourceSiteDataModel : BaseDataModel<BradaRa.Common.SourceData.DataSite>, IEditable
    {
        #region Variables

        private bool _isSelected;
        /// <summary>
        /// True for a site not yet stored; Apply then calls SiteAdd.
        /// </summary>
        private bool _creation;
        private SourceSiteDataModel _modify;

        #endregion

        #region Properties

        public bool Creation
        {
            get { return _creation; }
            private set
            {
                if (_creation != value)
                {
                    _creation = value;
                    OnPropertyChanged("Creation");
                }
            }
        }

        public string Description
        {
            get { return _data.Description; }
            set
            {
                if (value != _data.Description)
                {
                    _data.Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Read-only. It changes only when Apply replaces the record, for instance with the ID
        /// assigned by SiteAdd.
        /// </summary>
        public long ID
        {
            get { return _data.ID; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                    // Sent after the change notification, carrying this wrapper, and only when the
                    // flag really changes.
                    SignalManager.SendSignal("SiteSelectionChanged", this);
                }
            }
        }

        public double Latitude
        {
            get { return _data.Latitude; }
            set
            {
                if (_data.Latitude != value)
                {
                    _data.Latitude = value;
                    OnPropertyChanged("Latitude");
                    // Position has no backing field, so a coordinate change is the only way
                    // bindings learn that it moved.
                    OnPropertyChanged("Position");
                }
            }
        }

        public double Longitude
        {
            get { return _data.Longitude; }
            set
            {
                if (_data.Longitude != value)
                {
                    _data.Longitude = value;
                    OnPropertyChanged("Longitude");
                    OnPropertyChanged("Position");
                }
            }
        }

        public SourceSiteDataModel Modify
        {
            get { return _modify; }
            private set
            {
                if (_modify != value)
                {
                    _modify = value;
                    OnPropertyChanged("Modify");
                }
            }
        }

        public string Name
        {
            get { return _data.Name; }
            set
            {
                if (_data.Name != value)
                {
                    _data.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public Location Position
        {
            get
            {
                // A new Location is built on each read; latitude 45.5 and longitude 6.2 give
                // Location(45.5, 6.2).
                return new Location(_data.Latitude, _data.Longitude);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// New site: an empty record with Creation set and editing started, so the form can bind to
        /// Modify.
        /// </summary>
        public SourceSiteDataModel() : base(new BradaRa.Common.SourceData.DataSite())
        {
            _isSelected = true;
            _creation = true;
            _modify = null;
            Edit();
        }

        public SourceSiteDataModel(BradaRa.Common.SourceData.DataSite data)
            : base(data)
        {
            _isSelected = true;
            _creation = false;
            _modify = null;
        }

        #endregion

        #region Methods

        public void Apply()
        {
            if (_modify == null) { return; }
            if (_creation == true)
            {
                // Only the four editable fields are sent; the returned record, with its stored ID,
                // replaces _data.
                _data = MainViewModel.Instance.Source.Commands.SiteAdd(_modify.Name, _modify.Description, _modify.Latitude, _modify.Longitude);
            }
            else
            {
                // Update path: sends the copy's record, then adopts that same record as _data.
                MainViewModel.Instance.Source.Commands.SiteUpdate(_modify.GetData());
                _data = _modify.GetData();
            }

            // Apply set _data directly, so notifications for each field follow once editing is
            // closed.
            Creation = false;
            Modify?.Dispose();
            Modify = null;
            //====================================
            // Notification de changements pour la datagrid sites.
            //====================================
            OnPropertyChanged("Name");
            OnPropertyChanged("Longitude");
            OnPropertyChanged("Latitude");
            OnPropertyChanged("Description");
            OnPropertyChanged("Position");
        }

        public void Discard()
        {
            Modify?.Dispose();
            Modify = null;
        }

        public void Edit()
        {
            if (_modify != null) { return; }
            // Cloning keeps edits in the copy until Apply; repeated Edit calls keep the existing
            // copy.
            Modify = new SourceSiteDataModel(_data.Clone());
        }

        protected override void OnDispose()
        {
            if (_modify != null)
            {
                _modify.Dispose();
                _modify = null;
            }
        }

        #endregion
    }
}
