/*
 * Wraps one video file record (DataFileVideo) for binding. Its only relation is a target; there is
 * no filter. Time holds the length in milliseconds and is also exposed as a TimeSpan through
 * Duration. Editing follows the same copy-and-commit flow as the frame models. Edit opens a copy
 * over a cloned record, Apply stores it with FileVideoAdd or FileVideoUpdate and adopts the
 * result, and Discard throws the copy away. The string constructor opens that copy immediately in
 * creation mode.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.DataModels;
using BradaRa.Common.SourceData;
using System;
using static System.Net.Mime.MediaTypeNames;

namespace BradaRa.Client.DataModels.Sources
{
    public sealed class SourceFileVideoDataModel : BaseDataModel<DataFileVideo>, DataModels.WorkExport.IWorkExportFile, IVerifyFile, IEditable
    {
        #region Variables

        private bool _creation;
        private bool _isSelected;
        private MediaType _mediaType;

        private SourceTargetDataModel _target;

        private SourceFileVideoDataModel _modify;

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

                    OnPropertyChanged(nameof(Creation));
                }
            }
        }

        /// <summary>
        /// View of Time as a TimeSpan, for example Time 90000 gives 1 minute 30 seconds, and a null
        /// Time gives null.
        /// </summary>
        public TimeSpan? Duration
        {
            get 
            {
                if (!_data.Time.HasValue)
                    return null;

                return TimeSpan.FromMilliseconds(_data.Time.Value);
            }
            set
            {
                // A null value clears Time and raises Duration even when Time was already null.
                if (!value.HasValue)
                {
                    _data.Time = null;

                    OnPropertyChanged(nameof(Duration));
                }
                else
                if (_data.Time != value.Value.TotalMilliseconds)
                {
                    // The fractional TotalMilliseconds is compared against the stored whole
                    // milliseconds, then truncated on store, so 1500.7 ms is kept as 1500. Only
                    // Duration is raised here; the Time setter raises only Time.
                    _data.Time = (long)value.Value.TotalMilliseconds;

                    OnPropertyChanged(nameof(Duration));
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

        public string FileName
        {
            get
            {
                // A target lacking Night or carrying only the default date is replaced by details
                // loaded for TargetID. The new wrapper is kept for later reads.
                if (_target.Night == null || _target.Night.Date == DateTime.MinValue)
                    _target = new SourceTargetDataModel(MainViewModel.Instance.Source.Commands.TargetDetailAll(_data.TargetID));

                return MainViewModel.Instance.Source.GetFilename(FileCategories.Light, _data.File, _target);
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

        /// <summary>
        /// The setter signals SelectionChanged after notifying; SetSelection skips the signal.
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

        public SourceFileVideoDataModel Modify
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
        /// Creation path: only File is set. The target wrapper holds just TargetID, and Edit opens
        /// the copy that Apply will add.
        /// </summary>
        public SourceFileVideoDataModel(string file) : base(new DataFileVideo() { File = file })
        {
            _isSelected = true;
            _creation = true;

            _modify = null;

            _mediaType = file.GetMediaType();

            if (_data.Target != null)
                _target = new SourceTargetDataModel(_data.Target);
            else
                _target = new SourceTargetDataModel(new DataTarget() { ID = _data.TargetID });

            Edit();
        }

        /// <summary>
        /// Existing-record path: Creation stays false and no copy exists until Edit is called.
        /// </summary>
        public SourceFileVideoDataModel(DataFileVideo data) : base(data)
        {
            _isSelected = true;
            _creation = false;

            _modify = null;

            _mediaType = data.File.GetMediaType();

            if (data.Target != null)
                _target = new SourceTargetDataModel(data.Target);
            else
                _target = new SourceTargetDataModel(new DataTarget() { ID = data.TargetID });
        }

        /// <summary>
        /// Returns early when there is no edit copy.
        /// </summary>
        public void Apply()
        {
            if (_modify == null)
                return;

            if (_creation)
            {
                // New record: only the copy's target ID, file and Time are passed. The returned
                // record replaces _data and supplies the stored ID.
                _data = MainViewModel.Instance.Source.Commands.FileVideoAdd(_modify.Target.ID, _modify.File, _modify.Time, false);
            }
            else
            {
                // The copy's GetData syncs its target into its record, which is sent and then
                // adopted as _data.
                MainViewModel.Instance.Source.Commands.FileVideoUpdate(_modify.GetData());

                _data = _modify.GetData();
            }

            // The target wrapper is rebuilt because it belonged to the replaced record.
            _target = new SourceTargetDataModel(_data.Target ?? new DataTarget() { ID = _data.TargetID });

            Creation = false;

            Modify?.Dispose();
            Modify = null;

            // Fields are announced by hand because swapping _data bypassed the setters; Duration
            // is not among them.
            OnPropertyChanged(nameof(File));
            OnPropertyChanged(nameof(Ignore));
            OnPropertyChanged(nameof(Target));
            OnPropertyChanged(nameof(Time));
        }

        public void Discard()
        {
            Modify?.Dispose();
            Modify = null;
        }

        /// <summary>
        /// Does nothing while a copy is open, so pending changes are kept.
        /// </summary>
        public void Edit()
        {
            if (_modify != null)
                return;

            Modify = new SourceFileVideoDataModel(_data.Clone());
        }

        /// <summary>
        /// Only Target is cleared before refilling from the wrapper, so TargetID survives unchanged
        /// when _target is null. Returns the live _data.
        /// </summary>
        public override DataFileVideo GetData()
        {
            _data.Target = null;

            if (_target != null)
            {
                _data.TargetID = _target.ID;
                _data.Target = _target.GetData();
            }

            return _data;
        }

        /// <summary>
        /// Notifies unconditionally and sends no SelectionChanged signal.
        /// </summary>
        public void SetSelection(bool value)
        {
            _isSelected = value;

            OnPropertyChanged(nameof(IsSelected));
        }

        /// <summary>
        /// Releases the edit copy and target wrapper and nulls both fields.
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
        }

        #endregion
    }
}
