using BradaRa.Client.DataModels.WorkExport;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.DataModels;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.DataModels.Sources {
	/// <summary>
	/// Source global dark data model
	/// </summary>
	public sealed class SourceGlobalDarkDataModel : BaseDataModel<DataGlobalDark>, IWorkExportFile, IEditable {

		/// <summary>
		/// Definition
		/// </summary>
		#region Members

		/// <summary>
		/// Private
		/// </summary>
		#region Private	

		private bool _creation;
		private bool _isSelected;
		private MediaType _mediaType;
		private SourceEquipmentDataModel _equipment;
		private SourceGlobalDarkDataModel _modify;

		#endregion

		#region Accessor

		/// <summary>
		/// Set media creation status
		/// </summary>
		public bool Creation {
			get => _creation;
			private set {
				if(_creation != value) {
					_creation = value;
					OnPropertyChanged(nameof(Creation));
				}
			}
		}

		/// <summary>
		/// Source global dark database file unique path
		/// </summary>
		public string File {
			get => _data.File;
			set {
				if(_data.File != value) {
					_data.File = value;
					OnPropertyChanged(nameof(File));
				}
			}
		}

		/// <summary>
		/// Source global dark filename, used in export functionnality
		/// </summary>
		public string FileName => MainViewModel.Instance.Source.GetFilename(FileCategories.GlobalDark, _data.File, _equipment.ID);

		/// <summary>
		/// Global dark identifier
		/// </summary>
		public long ID => _data.ID;

		/// <summary>
		/// Ignore flag, no in the current use
		/// </summary>
		public bool Ignore => false;

		/// <summary>
		/// UI selectable status
		/// </summary>
		public bool IsSelected {
			get => _isSelected;
			set {
				if(_isSelected != value) {
					_isSelected = value;
					OnPropertyChanged(nameof(IsSelected));
					SignalManager.SendSignal("SelectionChanged", this);
				}
			}
		}

		/// <summary>
		/// Equipment 
		/// </summary>
		public SourceEquipmentDataModel Equipment {
			get => _equipment;
			set {
				if(_equipment != value) {
					_equipment = value;
					OnPropertyChanged(nameof(Equipment));
				}
			}
		}

		/// <summary>
		/// Media type, indicate interface object type to media picture or video
		/// </summary>
		public MediaType MediaType => _mediaType;

		/// <summary>
		/// Modifiable instance composition
		/// </summary>
		public SourceGlobalDarkDataModel Modify {
			get => _modify;
			private set {
				if(_modify != value) {
					_modify = value;
					OnPropertyChanged(nameof(Modify));
				}
			}
		}

		/// <summary>
		/// Instant T
		/// </summary>
		public long? Time {
			get => _data.Time;
			set {
				if(_data.Time != value) {
					_data.Time = value;
					OnPropertyChanged(nameof(Time));
				}
			}
		}

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor, new entity creation
		/// </summary>
		/// <param name="file">File, absolute path</param>
		public SourceGlobalDarkDataModel(string file) : base(new DataGlobalDark() { File = file }) {
			// New entities start selected and in creation mode, so the first Apply takes the add
			// path instead of the update path.
			_isSelected = true;
			_creation = true;
			_modify = null;
			// The media type is only set in the constructors, so changing File later does not
			// update it.
			_mediaType = file.GetMediaType();
			// An embedded equipment takes precedence over the bare EquipmentID. With only an ID, a
			// placeholder equipment holding just that ID is built. With neither, _equipment stays
			// null.
			if(_data.Equipment != null) {
				_equipment = new SourceEquipmentDataModel(_data.Equipment);
			} else if(_data.EquipmentID is not null) {
				_equipment = new SourceEquipmentDataModel(new DataEquipment() { ID = (long)_data.EquipmentID });
			}
			// Opens the edit copy at once, so a new entry is filled in through Modify before its
			// first Apply.
			Edit();
		}

		/// <summary>
		/// Constructor, existing entity creation
		/// </summary>
		/// <param name="data">Data instance</param>
		public SourceGlobalDarkDataModel(DataGlobalDark data) : base(data) {
			_isSelected = true;
			_creation = false;
			_modify = null;
			_mediaType = data.File.GetMediaType();
			if(_data.Equipment != null) {
				_equipment = new SourceEquipmentDataModel(_data.Equipment);
			} else if(_data.EquipmentID is not null) {
				_equipment = new SourceEquipmentDataModel(new DataEquipment() { ID = (long)_data.EquipmentID });
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Public
		/// </summary>
		#region Public

		/// <summary>
		/// Apply Editing mode
		/// </summary>
		public void Apply() {
			if(_modify is null) {
				return;
			}

			// The add path reads _modify.Equipment.ID without a null check, so the edit copy must
			// have an equipment before Apply.
			if(_creation) {
				_data = MainViewModel.Instance.Source.Commands.GlobalDarkAdd(
					_modify.Equipment.ID, _modify.File, _modify.Time);
			} else {
				// The edit copy's GetData rebuilds Equipment and EquipmentID from its equipment
				// model, and that same object then becomes this instance's data.
				MainViewModel.Instance.Source.Commands.GlobalDarkUpdate(_modify.GetData());
				_data = _modify.GetData();
			}
			// Rebuilds the equipment model from the stored data, so it matches what was just added
			// or updated.
			_equipment = _data.Equipment != null ? new SourceEquipmentDataModel(_data.Equipment)
				: _data.EquipmentID is not null ? new SourceEquipmentDataModel(new DataEquipment() { ID = (long)_data.EquipmentID }) : null;
			// Cleared after the first successful apply, so later applies update instead of adding
			// again.
			Creation = false;
			Modify?.Dispose();
			Modify = null;

			// Replacing _data bypasses the property setters, so these notifications are raised by
			// hand.
			OnPropertyChanged(nameof(File));
			OnPropertyChanged(nameof(Equipment));
			OnPropertyChanged(nameof(Time));
		}

		/// <summary>
		/// Discard Editing mode
		/// </summary>
		public void Discard() {
			Modify?.Dispose();
			Modify = null;
		}

		/// <summary>
		/// Start edition to create Modify instance to editing modification operation
		/// </summary>
		public void Edit() {
			// Keeps an open edit copy, so repeated calls never discard pending changes.
			if(_modify is not null) {
				return;
			}
			// Works on a clone, so edits leave _data untouched until Apply. Using the data
			// constructor matters: the file constructor calls Edit itself and would recurse.
			Modify = new SourceGlobalDarkDataModel(_data.Clone());
		}

		/// <summary>
		/// Retrieve data to save operation on the database
		/// </summary>
		/// <returns>Data instance</returns>
		public override DataGlobalDark GetData() {
			// Both references are cleared first, so a null equipment model leaves neither a stale
			// Equipment nor a stale EquipmentID in the saved data.
			_data.Equipment = null;
			_data.EquipmentID = null;
			if(_equipment is not null) {
				_data.EquipmentID = _equipment.ID;
				_data.Equipment = _equipment.GetData();
			}
			return _data;
		}

		/// <summary>
		/// Update selection with new entry, without event notification
		/// </summary>
		/// <param name="value">value to apply</param>
		public void SetSelection(bool value) {
			// Bypasses the setter, so no SelectionChanged signal is sent. Bindings still refresh
			// through the property notification.
			_isSelected = value;
			OnPropertyChanged(nameof(IsSelected));
		}

		#endregion

		/// <summary>
		/// Protected
		/// </summary>
		#region Protected

		/// <summary>
		/// Impletation of dispose (destructor) method for concret instance dispose
		/// </summary>		
		protected override void OnDispose() {

			if(_modify is not null) {
				_modify.Dispose();
				_modify = null;
			}

			if(_equipment is not null) {
				_equipment.Dispose();
				_equipment = null;
			}
		}

		#endregion

		#endregion
	}
}
