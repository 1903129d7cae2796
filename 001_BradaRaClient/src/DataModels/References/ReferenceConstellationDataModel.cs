/*
 * Wraps a constellation reference record and owns three child wrappers, for its season, quadrant
 * and zone. The constructor builds a child only for each nested record that is present. The child
 * properties can then be swapped by reference. GetData writes the current children back into the
 * record, both the nested object and its ID, before returning it, and OnDispose releases the
 * children. Scalar properties such as Label or Declination write through to the record and raise a
 * change only when the value differs.
 */
namespace BradaRa.Client.DataModels.References
{
    #region using
    using BradaRa.Client.ViewModels.Core;
    #endregion

    public sealed class ReferenceConstellationDataModel : BaseDataModel<Common.ReferentialData.DataRefConstellation>
    {
        #region Variables
        /// <summary>
        /// Selection flag held only in the wrapper, not in the record.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// Child wrapper for the season. It is null when the record had none or it was cleared, and
        /// GetData takes Season and SeasonID from it.
        /// </summary>
        private ReferenceSeasonDataModel _season;
        private ReferenceQuadrantDataModel _quadrant;
        private ReferenceZoneDataModel _zone;
        #endregion

        #region Properties
        public string Declination
        {
            get { return _data.Declination; }
            set
            {
                if (value != _data.Declination)
                {
                    _data.Declination = value;
                    OnPropertyChanged("Declination");
                }
            }
        }

        public string ID
        {
            get { return _data.ID; }
            set
            {
                if (value != _data.ID)
                {
                    _data.ID = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public string Label
        {
            get { return _data.Label; }
            set
            {
                if (value != _data.Label)
                {
                    _data.Label = value;
                    OnPropertyChanged("Label");
                }
            }
        }

        public string LabelLatin
        {
            get { return _data.LabelLatin; }
            set
            {
                if (value != _data.LabelLatin)
                {
                    _data.LabelLatin = value;
                    OnPropertyChanged("LabelLatin");
                }
            }
        }

        public string MainStar
        {
            get { return _data.MainStar; }
            set
            {
                if (value != _data.MainStar)
                {
                    _data.MainStar = value;
                    OnPropertyChanged("MainStar");
                }
            }
        }

        /// <summary>
        /// Compared by reference, so assigning a different wrapper for the same quadrant still
        /// raises a change.
        /// </summary>
        public ReferenceQuadrantDataModel Quadrant
        {
            get { return _quadrant; }
            set
            {
                if (value != _quadrant)
                {
                    _quadrant = value;
                    OnPropertyChanged("Quadrant");
                }
            }
        }

        public string RightAssencion
        {
            get { return _data.RightAssencion; }
            set
            {
                if (value != _data.RightAssencion)
                {
                    _data.RightAssencion = value;
                    OnPropertyChanged("RightAssencion");
                }
            }
        }

        public ReferenceSeasonDataModel Season
        {
            get { return _season; }
            set
            {
                if (value != _season)
                {
                    _season = value;
                    OnPropertyChanged("Season");
                }
            }
        }

        public ReferenceZoneDataModel Zone
        {
            get { return _zone; }
            set
            {
                if (value != _zone)
                {
                    _zone = value;
                    OnPropertyChanged("Zone");
                }
            }
        }
        #endregion

        #region Constructors

        public ReferenceConstellationDataModel(BradaRa.Common.ReferentialData.DataRefConstellation data) : base(data)
        {
            _isSelected = true;
            // A missing nested record leaves the matching child null instead of creating an empty
            // wrapper.
            if (data.Season != null) { _season = new ReferenceSeasonDataModel(data.Season); }
            if (data.Quadrant != null) { _quadrant = new ReferenceQuadrantDataModel(data.Quadrant); }
            if (data.Zone != null) { _zone = new ReferenceZoneDataModel(data.Zone); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the links from the children, not from what the record held before: each pair is
        /// first cleared, then set only if a child exists. For example, after Season is set to
        /// null, GetData returns a record whose Season and SeasonID are both null, even if it was
        /// loaded with a season. The returned record is the wrapped one itself.
        /// </summary>
        public override Common.ReferentialData.DataRefConstellation GetData()
        {
            _data.Season = null;
            _data.SeasonID = null;
            if (_season != null) { _data.Season = _season.GetData(); _data.SeasonID = _season.ID; }
            _data.Quadrant = null;
            _data.QuadrantID = null;
            if (_quadrant != null) { _data.Quadrant = _quadrant.GetData(); _data.QuadrantID = _quadrant.ID; }
            _data.Zone = null;
            _data.ZoneID = null;
            if (_zone != null) { _data.Zone = _zone.GetData(); _data.ZoneID = _zone.ID; }
            return _data;
        }

        /// <summary>
        /// Disposes each owned child and nulls its field, so a later GetData call writes null
        /// links.
        /// </summary>
        protected override void OnDispose()
        {
            if (_season != null)
            {
                _season.Dispose();
                _season = null;
            }
            if (_quadrant != null)
            {
                _quadrant.Dispose();
                _quadrant = null;
            }
            if (_zone != null)
            {
                _zone.Dispose();
                _zone = null;
            }
        }       

        #endregion
    }
}
