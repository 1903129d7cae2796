using BradaRa.Client.Models.SourceManager;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.DataModels;
using BradaRa.Client.ViewModels.Popups;
using BradaRa.Common.SourceData;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.DataModels.Sources {
	/// <summary>
	/// Source night data model
	/// </summary>
	public sealed class SourceNightDataModel : BaseDataModel<DataNight>, IComparable<SourceNightDataModel>, IEditable {

		#region Members

		#region Private

		private bool _isSelected;
		private bool _creation;
		private bool _transitiveMode;
		private SourceNightDataModel _modify;
		private SourceNightDataModel _transitive; //background and transitive version
		private SourceSiteDataModel _site;
		private SourceEquipmentDataModel _equipment;
		private List<SourceResultDataModel> _results;
		private List<SourceNightTargetSummaryDataModel> _summaryTargets;

		private RelayCommand<SourceResultDataModel> _imageCommand;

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
		/// Observation date
		/// </summary>
		public DateTime Date {
			get {
				// While transitive mode is on, reads and writes go to the transitive copy and
				// _data stays unchanged until a forced apply.
				if(_transitive is not null) {
					return _transitive.Date;
				}
				return _data.Date;
			}
			set {
				if(_transitive is not null) {
					if(_transitive.Date != value) {
						_transitive.Date = value;
						OnPropertyChanged(nameof(Date));
					}
				} else {
					if(_data.Date != value) {
						_data.Date = value;
						OnPropertyChanged(nameof(Date));
					}
				}
				// Detail is composed from Date, so it is raised on every set, even when the value
				// is unchanged.
				OnPropertyChanged(nameof(Detail));
			}
		}

		/// <summary>
		/// Observation detail displayed into date selection component
		/// </summary>
		public string Detail {
			get {
				string detail;
				if(_transitive is not null) {
					// Formats as abbreviated day name, two-digit day, abbreviated month and
					// four-digit year in the current culture. Then " / equipment name" and " /
					// site name" are appended when present.
					detail = _transitive.Date.ToString("ddd dd MMM yyyy");
					if(_transitive.Equipment is not null) { detail += " / " + _transitive.Equipment.Name; }
					if(_transitive.Site is not null) {
						// The formatted date is never blank, so the separator before the site is
						// always added.
						if(!string.IsNullOrWhiteSpace(detail)) { detail += " / "; }
						detail += _transitive.Site.Name;
					}
				} else {
					// Reads Equipment and Site from _data rather than from the model fields;
					// GetData rebuilds these from the models.
					detail = _data.Date.ToString("ddd dd MMM yyyy");
					if(_data.Equipment is not null) { detail += " / " + _data.Equipment.Name; }
					if(_data.Site is not null) {
						if(!string.IsNullOrWhiteSpace(detail)) { detail += " / "; }
						detail += _data.Site.Name;
					}
				}
				return detail;
			}
		}

		/// <summary>
		/// Description of observation session
		/// </summary>
		public string Description {
			get {
				if(_transitive is not null) {
					return _transitive.Description;
				}
				return _data.Description;
			}
			set {
				if(_transitive is not null) {
					if(_transitive.Description != value) {
						_transitive.Description = value;
						OnPropertyChanged(nameof(Description));
					}
				} else {
					if(_data.Description != value) {
						_data.Description = value;
						OnPropertyChanged(nameof(Description));
					}
				}
			}
		}

		/// <summary>
		/// Equipment used for session
		/// </summary>
		public SourceEquipmentDataModel Equipment {
			get {
				if(_transitive is not null) {
					return _transitive.Equipment;
				}
				return _equipment;
			}
			set {
				if(_transitive is not null) {
					if(_transitive.Equipment != value) {
						_transitive.Equipment = value;
						OnPropertyChanged(nameof(Equipment));
					}
				} else {
					if(_equipment != value) {
						_equipment = value;
						OnPropertyChanged(nameof(Equipment));
					}
				}
				OnPropertyChanged(nameof(Detail));
			}
		}

		/// <summary>
		/// Night identifier
		/// </summary>
		public long ID {
			get {
				if(_transitive is not null) {
					return _transitive.ID;
				}
				return _data.ID;
			}
			private set {
				if(_transitive is not null) {
					if(_transitive.ID != value) {
						_transitive.ID = value;
						OnPropertyChanged(nameof(ID));
					}
				} else {
					if(_data.ID != value) {
						_data.ID = value;
						OnPropertyChanged(nameof(ID));
					}
				}
			}
		}

		/// <summary>
		/// Image command view
		/// </summary>
		public ICommand ImageCommand => _imageCommand;

		/// <summary>
		/// UI selectable status
		/// </summary>
		public bool IsSelected {
			get => _isSelected;
			set {
				if(_isSelected != value) {
					_isSelected = value;
					OnPropertyChanged(nameof(IsSelected));
					SignalManager.SendSignal("SiteSelectionChanged", this);
				}
			}
		}

		/// <summary>
		/// Modifiable instance composition
		/// </summary>
		public SourceNightDataModel Modify {
			get => _modify;
			private set {
				if(_modify != value) {
					_modify = value;
					OnPropertyChanged(nameof(Modify));
				}
			}
		}

		/// <summary>
		/// Result underlying group
		/// </summary>
		public List<SourceResultDataModel> Results {
			get => _results;
			set {
				if(_results != value) {
					_results = value;
					OnPropertyChanged(nameof(Results));
				}
			}
		}

		/// <summary>
		/// Site where observations were performed
		/// </summary>
		public SourceSiteDataModel Site {
			get {
				if(_transitive is not null) {
					return _transitive.Site;
				}
				return _site; 
			}
			set {
				if(_transitive is not null) {
					if(_transitive.Site != value) {
						_transitive.Site = value;
						OnPropertyChanged(nameof(Site));
					}
				} else {
					if(_site != value) {
						_site = value;
						OnPropertyChanged(nameof(Site));
					}
				}
				OnPropertyChanged(nameof(Detail));
			}
		}

		/// <summary>
		/// Result target summary to generate angular target cluster
		/// </summary>
		public List<SourceNightTargetSummaryDataModel> SummaryTargets {
			get => _summaryTargets;
			set {
				if(_summaryTargets != value) {
					_summaryTargets = value;
					OnPropertyChanged(nameof(SummaryTargets));
				}
			}
		}

		/// <summary>
		/// List of target angular cluster
		/// </summary>
		public string TargetList {
			get {
				string targets = string.Empty;
				// Always reads _data, even in transitive mode. For example, names "A" and "B" give
				// "A, B". A blank first name suppresses the comma after it.
				if(_data.Targets is not null) {
					foreach(var item in _data.Targets) {
						if(!string.IsNullOrWhiteSpace(targets)) {
							targets += ", "; 
						}
						targets += item.Name;
					}
				}
				return targets;
			}
		}

		/// <summary>
		/// Title of session
		/// </summary>
		public string Title {
			get {
				if(_transitive is not null) {
					return _transitive.Title;
				}
				return _data.Title;
			}
			set {
				if(_transitive is not null) {
					if(_transitive.Title != value) {
						_transitive.Title = value;
						OnPropertyChanged(nameof(Title));
					}
				} else {
					if(_data.Title != value) {
						_data.Title = value;
						OnPropertyChanged(nameof(Title));
					}
				}
			}
		}

		/// <summary>
		/// Total bias
		/// </summary>
		public long TotalBias => _data.TotalBias;
		
		/// <summary>
		/// Total darks
		/// </summary>
		public long TotalDark => _data.TotalDark;

		/// <summary>
		/// Total flats
		/// </summary>
		public long TotalFlat => _data.TotalFlat;
		
		/// <summary>
		/// Total poses
		/// </summary>
		public TimeSpan TotalPose {
			get {
				// Sums each target's TotalPose. This stays zero until LoadSummaryTargets has run.
				if(_summaryTargets is not null && _summaryTargets.Count > 0) {
					TimeSpan pose = new TimeSpan();
					foreach(var item in _summaryTargets) {
						pose += item.TotalPose;
					}
					return pose;
				}
				return TimeSpan.Zero;
			}
		}

		/// <summary>
		/// Set transitive mode wit add or update operation
		/// </summary>
		public bool TransitiveMode {
			get => _transitiveMode;
			set {
				if(_transitiveMode != value) {
					_transitiveMode = value;
					OnPropertyChanged(nameof(TransitiveMode));
					// Turning the mode on snapshots a clone of _data into a separate instance.
					// Turning it off drops that copy without saving anything.
					if(_transitiveMode) {
						_transitive = new SourceNightDataModel(_data.Clone(), creation: false);
					} else {
						_transitive = null;
					}
				}
			}
		}

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor, new entity creation
		/// </summary>
		/// <param name="date">Observation date</param>
		public SourceNightDataModel(DateTime date) : base(new DataNight() {
			Date = date
		}) {
			// Default status
			_isSelected = true;
			_creation = true;
			_transitiveMode = false;
			_modify = null;
			_transitive = null;
			// New nights open an edit copy at once, so they are filled in through Modify.
			Edit();
		}

		/// <summary>
		/// Constructor, existing entity creation
		/// </summary>
		/// <param name="data">Data instance</param>
		/// <param name="creation">Creation mode, to signal that this instance is created by an undo commande restoring deleted instance</param>
		public SourceNightDataModel(DataNight data, bool creation = false) : base(data) {
			// Default status
			_isSelected = true;
			// Passing true marks an instance restored by undo, so its next forced or normal apply
			// adds it again.
			_creation = creation;
			_transitiveMode = false;
			_modify = null;
			_transitive = null;
			// Equipment
			if(data.Equipment is not null) {
				_equipment = new SourceEquipmentDataModel(data.Equipment);				
			}
			// Site
			if(data.Site is not null) {
				_site = new SourceSiteDataModel(data.Site);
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
			// Calls the overload explicitly, because a bare Apply() call binds to this
			// parameterless method.
			Apply(forceTransitive: false);
		}

		/// <summary>
		/// Apply Editing mode with force transitive mode if required
		/// </summary>
		/// <param name="forceTransitive">Force transitive mode to true if True</param>
		public void Apply(bool forceTransitive = false) {
			// && binds tighter than ||: this returns for a normal apply without an edit copy, or a
			// forced apply without a transitive copy.
			if(!forceTransitive && _modify is null || forceTransitive && _transitive is null) { return; }

			// In transitive mode a normal apply only moves the edit copy into the transitive copy.
			// Nothing is saved until Apply(forceTransitive: true).
			if(_transitiveMode && !forceTransitive) {
				// Apply modification before discarding
				_transitive = new SourceNightDataModel(data: _modify.GetData(), creation: false);

			} else { 

				if(_creation) {
					DataNight data;
					if(_transitiveMode) {
						// A forced apply saves the transitive copy; otherwise the edit copy is
						// saved.
						data = MainViewModel.Instance.Source.Commands.NightAdd(
							_transitive.Site?.ID,
							_transitive.Equipment?.ID,
							_transitive.Date,
							_transitive.Title,
							_transitive.Description);
					} else {
						data = MainViewModel.Instance.Source.Commands.NightAdd(
							_modify.Site?.ID,
							_modify.Equipment?.ID,
							_modify.Date,
							_modify.Title,
							_modify.Description);
					}
					// The full night is reloaded by its new ID, so _data carries the embedded
					// equipment and site used below.
					_data = MainViewModel.Instance.Source.Commands.NightDetailAll(data.ID);
				} else { 
					if(_transitiveMode) {
						MainViewModel.Instance.Source.Commands.NightUpdate(_transitive.GetData());
						_data = _transitive.GetData();
					} else {
						MainViewModel.Instance.Source.Commands.NightUpdate(_modify.GetData());
						_data = _modify.GetData();
					}
				} 
			}

			/// Update equipment and site data model instances
			_equipment = null;
			if(_data.Equipment is not null) {
				_equipment = new SourceEquipmentDataModel(_data.Equipment);
			}
			_site = null;
			if(_data.Site is not null) {
				_site = new SourceSiteDataModel(_data.Site);
			}

			// Creation stays true while changes are only staged, so the later forced apply still
			// adds instead of updating.
			if(!_transitiveMode || forceTransitive) { Creation = false; }
			// A forced apply ends transitive mode; the setter already drops the transitive copy.
			if(_transitiveMode && forceTransitive) { TransitiveMode = false; _transitive = null; }
			
			Modify?.Dispose();
			Modify = null;
			
			// Notify modification
			OnPropertyChanged(nameof(ID));
			OnPropertyChanged(nameof(Site));
			OnPropertyChanged(nameof(Equipment));
			OnPropertyChanged(nameof(Date));
			OnPropertyChanged(nameof(Title));
			OnPropertyChanged(nameof(Description));
			OnPropertyChanged(nameof(TotalBias));
			OnPropertyChanged(nameof(TotalDark));
			OnPropertyChanged(nameof(TotalFlat));
			OnPropertyChanged(nameof(Detail));
		}


		/// <summary>
		/// Compare two instances
		/// </summary>
		/// <param name="other">Other instance to compare</param>
		/// <returns>1 when greater than, 0 when equals, -1 when lower than</returns>
		public int CompareTo(SourceNightDataModel other) {
			// Orders by Date, which follows the transitive copy when present. other must not be
			// null.
			return Date.CompareTo(other.Date);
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
			if(_modify is not null) {
				return;
			}
			// In transitive mode, edits start from the staged transitive values, not from _data.
			if(_transitiveMode) {
				Modify = new SourceNightDataModel(_transitive.GetData().Clone(), creation: false);
			} else {
				Modify = new SourceNightDataModel(_data.Clone(), creation: false);
			}
		}

		/// <summary>
		/// Retrieve data to save operation on the database
		/// </summary>
		/// <returns>Data instance</returns>
		public override DataNight GetData() {
			// Equipment and Site follow the transitive copy in transitive mode. The returned data
			// can therefore pair _data's other fields with the staged equipment and site.
			_data.Equipment = null; _data.EquipmentID = null;
			if(Equipment is not null) {
				_data.Equipment = Equipment.GetData();
				_data.EquipmentID = Equipment.ID;
			}
			_data.Site = null; _data.SiteID = null;
			if(Site is not null) { 
				_data.Site = Site.GetData();
				_data.SiteID = Site.ID;
			}

			return _data;
		}

		/// <summary>
		/// Load night results and load it into Results collection
		/// </summary>
		public void LoadResults() {
			List<SourceResultDataModel> results = [];
			// ID follows the transitive copy when one exists.
			List<DataResult> dataResults = MainViewModel.Instance.Source.Commands.ResultListByNight(ID);
			foreach(var item in dataResults) {
				results.Add(new SourceResultDataModel(item));
			}
			Results = results;
		}

		/// <summary>
		/// Load night's target summary for generate targets angular cluster
		/// </summary>
		public void LoadSummaryTargets() {
			List<SourceNightTargetSummaryDataModel> targets = [];
			List<DataNightTargetSummary> dataNightTargetSummaries = MainViewModel.Instance.Source.Commands.NightTargetListSummary(ID);
			foreach(var item in dataNightTargetSummaries) {
				targets.Add(new SourceNightTargetSummaryDataModel(item));
			}
			// Sorted by target name through CompareTo.
			targets.Sort();
			SummaryTargets = targets;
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

			if(_transitive is not null) {
				_transitive.Dispose();
				_transitive = null;
			}

			if(_site is not null) {
				_site.Dispose();
				_site = null;
			}

			if(_equipment is not null) {
				_equipment.Dispose();
				_equipment = null;
			}

			if(_results is not null) {
				foreach(var item in _results) {
					item.Dispose();
				}
				_results.Clear();
				_results = null;
			}

			if(_summaryTargets is not null) {
				foreach(var item in _summaryTargets) {
					item.Dispose();
				}
				_summaryTargets.Clear();
				_summaryTargets = null;
			}

		}

		#endregion

		#endregion

		#region Command

		/// <summary>
		/// Impletation of initialisation method for command instance creation
		/// </summary>
		protected override void OnInitializeCommand() {
			_imageCommand = new RelayCommand<SourceResultDataModel>(OnImageCommandExecute);
		}

		/// <summary>
		/// Handle image command view
		/// </summary>
		/// <param name="parameter">Parameter image</param>
		private void OnImageCommandExecute(SourceResultDataModel parameter) {
			try {
				// Does nothing without a clicked result or before LoadResults has filled the list.
				if(parameter is null || _results is null || _results.Count == 0) { return; }

				List<IImageViewer> images = [ .. _results ];
				var context = new ImageViewerDataModel(images, parameter);
				MainViewModel.Instance.PopupOpen<ImageViewerPopupViewModel>(null, context);
			} catch(Exception exc) {
				// Errors are shown to the user instead of escaping the command handler.
				CoreMVVM.ShowError(exc);
			}
		}

		#endregion
	}
}
