/*
 * Wraps one global bias record (DataGlobalBias), which is tied to a piece of equipment rather than
 * a target or filter. The file name is built from the equipment ID, and Ignore always reports
 * false. Edits go through a copy in Modify opened by Edit. Apply stores that copy through
 * GlobalBiasAdd or GlobalBiasUpdate and adopts the returned or updated record, and Discard drops
 * it. The string constructor starts in creation mode with the copy open.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.DataModels;
using BradaRa.Common.SourceData;
using static System.Net.Mime.MediaTypeNames;

namespace BradaRa.Client.DataModels.Sources
{
    public sealed class SourceGlobalBiasDataModel : BaseDataModel<DataGlobalBias>, DataModels.WorkExport.IWorkExportFile, IEditable
    {
        #region Variables

        private bool _creation;
        private bool _isSelected;
        private MediaType _mediaType;

        /// <summary>
        /// Null when the record has neither an Equipment object nor an EquipmentID.
        /// </summary>
        private SourceEquipmentDataModel _equipment;

        private SourceGlobalBiasDataModel _modify;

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

        public string File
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
        /// Computed from the current equipment wrapper's ID on each read, with no notification.
        /// </summary>
        public string FileName
        {
            get { return MainViewModel.Instance.Source.GetFilename(FileCategories.GlobalBias, _data.File, _equipment.ID); }
        }

        public long ID
        {
            get { return _data.ID; }
        }

        /// <summary>
        /// Fixed at false; there is no setter.
        /// </summary>
        public bool Ignore
        {
            get { return false; }
        }

        /// <summary>
        /// The setter also sends SelectionChanged with this model as sender; SetSelection changes
        /// the flag without it.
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

        public MediaType MediaType { get { return _mediaType; } }

        public SourceGlobalBiasDataModel Modify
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

        #endregion
        #region Constructors

        /// <summary>
        /// Creation path: only File is set, so the equipment wrapper exists only if the record
        /// already carries Equipment or EquipmentID. Edit opens the copy that Apply adds.
        /// </summary>
        public SourceGlobalBiasDataModel(string file) : base(new DataGlobalBias() { File = file })
        {
            _isSelected = true;
            _creation = true;

            _modify = null;

            _mediaType = file.GetMediaType();

            // Equipment precedence: the Equipment object first, then EquipmentID, otherwise no
            // wrapper.
            if (_data.Equipment != null)
                _equipment = new SourceEquipmentDataModel(_data.Equipment);
            else if (_data.EquipmentID != null)
                _equipment = new SourceEquipmentDataModel(new DataEquipment() { ID = _data.EquipmentID.Value });

            Edit();
        }

        /// <summary>
        /// Stored-record path: no creation flag and no copy until Edit runs.
        /// </summary>
        public SourceGlobalBiasDataModel(DataGlobalBias data) : base(data)
        {
            _isSelected = true;
            _creation = false;

            _modify = null;

            _mediaType = data.File.GetMediaType();

            if (_data.Equipment != null)
                _equipment = new SourceEquipmentDataModel(_data.Equipment);
            else if (_data.EquipmentID != null)
                _equipment = new SourceEquipmentDataModel(new DataEquipment() { ID = _data.EquipmentID.Value });
        }

        /// <summary>
        /// No-op when no edit copy is open.
        /// </summary>
        public void Apply()
        {
            if (_modify == null)
                return;

            if (_creation)
            {
                // New record: only the copy's equipment ID and file are sent, and the returned
                // record becomes _data.
                _data = MainViewModel.Instance.Source.Commands.GlobalBiasAdd(_modify.Equipment.ID, _modify.File);
            }
            else
            {
                // GetData on the copy syncs its equipment into its record, which is sent and then
                // adopted.
                MainViewModel.Instance.Source.Commands.GlobalBiasUpdate(_modify.GetData());

                _data = _modify.GetData();
            }

            // The equipment wrapper is rebuilt from the adopted record with the constructors'
            // precedence, and is null when neither field is set.
            _equipment = _data.Equipment != null ? new SourceEquipmentDataModel(_data.Equipment)
                       : _data.EquipmentID != null ? new SourceEquipmentDataModel(new DataEquipment() { ID = _data.EquipmentID.Value }) : null;

            Creation = false;

            Modify?.Dispose();
            Modify = null;

            // Only File and Equipment are raised, since those are the settable fields replaced by
            // the swap.
            OnPropertyChanged(nameof(File));
            OnPropertyChanged(nameof(Equipment));
        }

        /// <summary>
        /// Discards pending edits without changing _data or Creation.
        /// </summary>
        public void Discard()
        {
            Modify?.Dispose();
            Modify = null;
        }

        /// <summary>
        /// Keeps an existing copy, so a second call preserves pending edits.
        /// </summary>
        public void Edit()
        {
            if (_modify != null)
                return;

            Modify = new SourceGlobalBiasDataModel(_data.Clone());
        }

        /// <summary>
        /// Both Equipment and EquipmentID are cleared before refilling, so a null wrapper leaves
        /// the record with no equipment at all. The live _data is returned.
        /// </summary>
        public override DataGlobalBias GetData()
        {
            _data.Equipment = null;
            _data.EquipmentID = null;

            if (_equipment != null)
            {
                _data.EquipmentID = _equipment.ID;
                _data.Equipment = _equipment.GetData();
            }

            return _data;
        }

        /// <summary>
        /// Notifies IsSelected unconditionally and sends no SelectionChanged signal.
        /// </summary>
        public void SetSelection(bool value)
        {
            _isSelected = value;

            OnPropertyChanged(nameof(IsSelected));
        }

        /// <summary>
        /// Releases the edit copy and equipment wrapper, nulling each field.
        /// </summary>
        protected override void OnDispose()
        {
            if (_modify != null)
            {
                _modify.Dispose();
                _modify = null;
            }

            if (_equipment != null)
            {
                _equipment.Dispose();
                _equipment = null;
            }
        }

        #endregion
    }
}
