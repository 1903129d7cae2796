/*
 * Wraps a target record (DataTarget) and keeps its night as a child SourceNightDataModel. The
 * constructor builds that child from the night embedded in the record. When none is embedded, it
 * uses a bare DataNight that holds only the record's NightID. GetData writes the child back into
 * the record before returning it.
 */
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.DataModels
{
    public sealed class SourceTargetDataModel 
        : BaseDataModel<DataTarget>
    {
        private bool _isSelected;

        /// <summary>
        /// Never null after construction, but it can later be set to null through Night.
        /// </summary>
        private SourceNightDataModel _night;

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
                    OnPropertyChanged(nameof(IsSelected));
                    SignalManager.SendSignal("SiteSelectionChanged", this);
                }
            }
        }

        public SourceNightDataModel Night
        {
            get { return _night; }
            set 
            {
                if (_night != value)
                {
                    _night = value;
                    OnPropertyChanged(nameof(Night));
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
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public SourceTargetDataModel(DataTarget data) 
            : base(data)
        {
            _isSelected = true;

            if (data.Night != null)
            {
                _night = new SourceNightDataModel(data.Night, false);
            }
            else
            {
                _night = new SourceNightDataModel(new DataNight() { ID = data.NightID }, false);
            }
        }

        public override DataTarget GetData()
        {
            // Night is cleared first so that a removed night model is not returned stale; NightID
            // is then left as it was.
            _data.Night = null;

            if (_night != null)
            {
                // Both the ID and the full night data come from the current night model, so
                // replacing Night changes what GetData returns.
                _data.NightID = _night.ID;
                _data.Night = _night.GetData();
            }

            return _data;
        }

        /// <summary>
        /// Disposes the owned night model.
        /// </summary>
        protected override void OnDispose()
        {
            if (_night != null)
            {
                _night.Dispose();
                _night = null;
            }
        }
    }
}
