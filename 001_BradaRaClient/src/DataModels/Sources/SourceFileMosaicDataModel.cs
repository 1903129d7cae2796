/*
 * Wraps one mosaic tile record (DataFileMosaic) for binding. It works like the light-frame model
 * but also carries the tile's PosX and PosY. Changes are made on an edit copy in Modify, created
 * by Edit over a cloned record. Apply then creates the record through FileMosaicAdd or sends it
 * through FileMosaicUpdate, adopts the resulting record and rebuilds the filter and target
 * wrappers from it. Discard drops the copy instead. The string constructor starts in creation mode
 * with the copy already open.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.DataModels;
using BradaRa.Common.SourceData;
using System;
using static System.Net.Mime.MediaTypeNames;

namespace BradaRa.Client.DataModels.Sources
{
    public sealed class SourceFileMosaicDataModel : BaseDataModel<DataFileMosaic>, DataModels.WorkExport.IWorkExportFile, IVerifyFile, IEditable
    {
        #region Variables

        /// <summary>
        /// Chooses between FileMosaicAdd and FileMosaicUpdate in Apply; cleared once Apply has
        /// stored the record.
        /// </summary>
        private bool _creation;
        private bool _isSelected;
        private MediaType _mediaType;

        /// <summary>
        /// Stays null when the record has neither a Filter object nor a non-blank FilterID.
        /// </summary>
        private SourceFilterDataModel _filter;
        private SourceTargetDataModel _target;

        /// <summary>
        /// Pending edit, or null. Setters on it change its own cloned record, not _data, until
        /// Apply adopts that record.
        /// </summary>
        private SourceFileMosaicDataModel _modify;

        #endregion

        #region Properties

        public string? Binning
        {
            get { return _data.Binning; }
            set
            {
                if (_data.Binning != value)
                {
                    _data.Binning = value;

                    OnPropertyChanged(nameof(Binning));
                }
            }
        }

        public bool Creation
        {
            get { return _creation; }
            private set
            {
                if (_creation != value)
                {
                    _creation = value;

                    OnPropertyChanged(nameof(Creation));
                }
            }
        }

        public string? File
        {
            get { return _data.File; }
            set
            {
                if (_data.File != value)
                {
                    _data.File = value;

                    OnPropertyChanged(nameof(File));
                }
            }
        }

        /// <summary>
        /// Not notified and recomputed on each read. Unlike the light and video models, the tile's
        /// PosX and PosY are passed to GetFilename as well.
        /// </summary>
        public string FileName
        {
            get
            {
                // A target without Night, or with only the default date, is replaced by the full
                // details loaded for the stored TargetID. That result is kept in _target for later
                // reads.
                if (_target.Night == null || _target.Night.Date == DateTime.MinValue)
                    _target = new SourceTargetDataModel(MainViewModel.Instance.Source.Commands.TargetDetailAll(_data.TargetID));

                return MainViewModel.Instance.Source.GetFilename(FileCategories.Mosaic, _data.File, _target, _data.PosX, _data.PosY);
            }
        }

        public SourceFilterDataModel Filter
        {
            get { return _filter; }
            set
            {
                if (_filter != value)
                {
                    _filter = value;

                    OnPropertyChanged(nameof(Filter));
                }
            }
        }

        public long? Gain
        {
            get { return _data.Gain; }
            set
            {
                if (_data.Gain != value)
                {
                    _data.Gain = value;

                    OnPropertyChanged(nameof(Gain));
                }
            }
        }

        public long ID
        {
            get { return _data.ID; }
        }

        public bool Ignore
        {
            get { return _data.Ignore; }
            set
            {
                if (_data.Ignore != value)
                {
                    _data.Ignore = value;

                    OnPropertyChanged(nameof(Ignore));
                }
            }
        }

        public long? ISO
        {
            get { return _data.ISO; }
            set
            {
                if (_data.ISO != value)
                {
                    _data.ISO = value;

                    OnPropertyChanged(nameof(ISO));
                }
            }
        }

        /// <summary>
        /// The setter notifies and also broadcasts SelectionChanged with this model as sender.
        /// SetSelection sets the same flag without the signal.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;

                    OnPropertyChanged(nameof(IsSelected));

                    SignalManager.SendSignal("SelectionChanged", this);
                }
            }
        }

        public MediaType MediaType { get { return _mediaType; } }

        public SourceFileMosaicDataModel Modify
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

        /// <summary>
        /// Tile column position, stored directly on the record. It has no nullable form, unlike
        /// most exposure fields here.
        /// </summary>
        public long PosX
        {
            get { return _data.PosX; }
            set
            {
                if (_data.PosX != value)
                {
                    _data.PosX = value;

                    OnPropertyChanged(nameof(PosX));
                }
            }
        }

        public long PosY
        {
            get { return _data.PosY; }
            set
            {
                if (_data.PosY != value)
                {
                    _data.PosY = value;

                    OnPropertyChanged(nameof(PosY));
                }
            }
        }

        public SourceTargetDataModel Target
        {
            get { return _target; }
            set
            {
                if (_target != value)
                {
                    _target = value;

                    OnPropertyChanged(nameof(Target));
                }
            }
        }

        public long? Temperature
        {
            get { return _data.Temperature; }
            set
            {
                if (_data.Temperature != value)
                {
                    _data.Temperature = value;

                    OnPropertyChanged(nameof(Temperature));
                }
            }
        }

        public long? Time
        {
            get { return _data.Time; }
            set
            {
                if (_data.Time != value)
                {
                    _data.Time = value;

                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Creation path: the record starts with File, PosX and PosY only. Edit at the end opens
        /// the copy that Apply will add.
        /// </summary>
        public SourceFileMosaicDataModel(string file, long posX, long posY) : base(new DataFileMosaic() { File = file, PosX = posX, PosY = posY })
        {
            _isSelected = true;
            _creation = true;

            _modify = null;

            _mediaType = file.GetMediaType();

            // Filter precedence: the Filter object first, then FilterID as a code, otherwise no
            // filter.
            if (_data.Filter != null)
                _filter = new SourceFilterDataModel(_data.Filter);
            else
            if (!string.IsNullOrWhiteSpace(_data.FilterID))
                _filter = new SourceFilterDataModel(new DataFilter() { Code = _data.FilterID });

            // A target wrapper always exists, holding just TargetID when no Target object is
            // present.
            if (_data.Target != null)
                _target = new SourceTargetDataModel(_data.Target);
            else
                _target = new SourceTargetDataModel(new DataTarget() { ID = _data.TargetID });

            Edit();
        }

        /// <summary>
        /// Existing-record path: no creation flag and no edit copy until Edit is called.
        /// </summary>
        public SourceFileMosaicDataModel(DataFileMosaic data) : base(data)
        {
            _isSelected = true;
            _creation = false;

            _modify = null;

            _mediaType = data.File.GetMediaType();

            if (data.Filter != null)
                _filter = new SourceFilterDataModel(data.Filter);
            else
            if (!string.IsNullOrWhiteSpace(data.FilterID))
                _filter = new SourceFilterDataModel(new DataFilter() { Code = data.FilterID });

            if (data.Target != null)
                _target = new SourceTargetDataModel(data.Target);
            else
                _target = new SourceTargetDataModel(new DataTarget() { ID = data.TargetID });
        }

        /// <summary>
        /// Does nothing when no edit copy is open.
        /// </summary>
        public void Apply()
        {
            if (_modify == null)
                return;

            if (_creation)
            {
                // New tile: all values are read from the edit copy, including its position. The
                // command's returned record becomes _data, giving this model the stored ID.
                _data = MainViewModel.Instance.Source.Commands.FileMosaicAdd(_modify.Target.ID, _modify.Filter?.Code, _modify.File, _modify.PosX, _modify.PosY, _modify.Time, _modify.Binning, _modify.Temperature, _modify.ISO, _modify.Gain, _modify.Ignore);
            }
            else
            {
                // GetData on the copy syncs its target and filter wrappers into its record before
                // the update. The same record then becomes _data.
                MainViewModel.Instance.Source.Commands.FileMosaicUpdate(_modify.GetData());

                _data = _modify.GetData();
            }

            // Wrappers are rebuilt from the adopted record, because the old ones belong to the
            // replaced data.
            _target = new SourceTargetDataModel(_data.Target ?? new DataTarget() { ID = _data.TargetID });
            _filter = _data.Filter != null ? new SourceFilterDataModel(_data.Filter)
                    : !string.IsNullOrWhiteSpace(_data.FilterID) ? new SourceFilterDataModel(new DataFilter() { Code = _data.FilterID }) : null;

            Creation = false;

            // The copy is disposed and cleared through the Modify property, so its change
            // notification fires.
            Modify?.Dispose();
            Modify = null;

            // Every bound field, PosX and PosY included, is announced manually because _data was
            // swapped without going through the setters.
            OnPropertyChanged(nameof(Binning));
            OnPropertyChanged(nameof(File));
            OnPropertyChanged(nameof(Filter));
            OnPropertyChanged(nameof(Gain));
            OnPropertyChanged(nameof(Ignore));
            OnPropertyChanged(nameof(ISO));
            OnPropertyChanged(nameof(PosX));
            OnPropertyChanged(nameof(PosY));
            OnPropertyChanged(nameof(Target));
            OnPropertyChanged(nameof(Temperature));
            OnPropertyChanged(nameof(Time));
        }

        /// <summary>
        /// Abandons pending changes; _data and Creation stay as they were.
        /// </summary>
        public void Discard()
        {
            Modify?.Dispose();
            Modify = null;
        }

        /// <summary>
        /// Keeps an open copy instead of recreating it, so pending edits survive a second call.
        /// </summary>
        public void Edit()
        {
            if (_modify != null)
                return;

            Modify = new SourceFileMosaicDataModel(_data.Clone());
        }

        /// <summary>
        /// Clears Target, Filter and FilterID, then refills them from the current wrappers. A null
        /// filter wrapper leaves no filter, and a null target wrapper leaves the previous TargetID.
        /// Returns the live _data object.
        /// </summary>
        public override DataFileMosaic GetData()
        {
            _data.Target = null;
            _data.Filter = null;
            _data.FilterID = null;

            if (_target != null)
            {
                _data.TargetID = _target.ID;
                _data.Target = _target.GetData();
            }

            if (_filter != null)
            {
                _data.FilterID = _filter.Code;
                _data.Filter = _filter.GetData();
            }

            return _data;
        }

        /// <summary>
        /// Silent counterpart of the IsSelected setter: it notifies unconditionally and sends no
        /// SelectionChanged signal.
        /// </summary>
        public void SetSelection(bool value)
        {
            _isSelected = value;

            OnPropertyChanged(nameof(IsSelected));
        }

        /// <summary>
        /// Releases the edit copy, target and filter wrappers once each, nulling the fields as it
        /// goes.
        /// </summary>
        protected override void OnDispose()
        {
            if (_modify != null)
            {
                _modify.Dispose();
                _modify = null;
            }

            if (_target != null)
            {
                _target.Dispose();
                _target = null;
            }

            if (_filter != null)
            {
                _filter.Dispose();
                _filter = null;
            }
        }

        #endregion
    }
}
