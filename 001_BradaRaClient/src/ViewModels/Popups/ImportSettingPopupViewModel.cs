using BradaRa.Client.DataModels;
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups {
	/// <summary>
	/// Représente le modèle de vue de la fenètre popup des paramètres à la suite d'un import.
	/// </summary>
	public sealed class ImportSettingPopupViewModel : PopupViewModel {
		#region Fields

		private bool _clearData;
		private bool _smartImport;
		private string _path;
		private DateTime _date;
		
		private ASIAIRImportDataModel? _data;
		private NightInfoDataModel _nightData;

		private RelayCommand? _directoryCommand;
		private RelayCommand? _selectAllCommand;
		private RelayCommand? _unselectAllCommand;
		private RelayCommand? _addSiteCommand;
		private RelayCommand? _selectInvertCommand;

		#endregion

		#region Properties

		/// <summary>
		/// Obtient la commande d'ajout d'un site d'observation.
		/// </summary>
		public ICommand AddSiteCommand {
			get { return _addSiteCommand!; }
		}

		/// <summary>
		/// Modifie la suppression des données origine.
		/// </summary>
		public bool ClearData {
			get {
				return _clearData;
			}
			set {
				if (_clearData != value) {
					_clearData = value;
					OnPropertyChanged(nameof(ClearData));
				}
			}
		}

		/// <summary>
		/// Obtient les données a importer.
		/// </summary>
		public ASIAIRImportDataModel? Data {
			get { return _data; }
			set {
				if (_data != value) {
					_data = value;
					OnPropertyChanged(nameof(Data));
				}
			}
		}

		/// <summary>
		/// Obtient ou défini la date d'import.
		/// </summary>
		public DateTime Date {
			get { return _date; }
			set {
				if(_date != value) {
					_date = value;
					OnPropertyChanged(nameof(Date));
					// Only the calendar day goes to the night data, so a time of 23:40 becomes
					// midnight of that same day. This line needs _nightData to be assigned
					// already.
					_nightData.Date = new DateTime(_date.Year, _date.Month, _date.Day);
				}
			}
		}

		/// <summary>
		/// Obtient la commande de modification du répertoire des données origine.
		/// </summary>
		public ICommand DirectoryCommand {
			get { return _directoryCommand!; }
		}

		/// <summary>
		/// Obtient ou défini le répertoire des données origine.
		/// </summary>
		public string? DirectorySource {
			get { return _path; }
			set {
				if(_path != value) {
					// A null path is stored as is; IsValid treats null or blank as invalid.
					_path = value!;
					OnPropertyChanged(nameof(DirectorySource));
					// IsValid depends on the path, so it must be raised whenever the path changes.
					OnPropertyChanged(nameof(IsValid));
				}
			}
		}

		/// <summary>
		/// Obtient la validité de la page.
		/// </summary>
		public bool IsValid {
			get {
				// Valid only when the directory exists on disk and, once data is loaded, at least
				// one item is selected. With no data, only the directory is checked.
				bool result = true;

				if (string.IsNullOrWhiteSpace(_path) || !Directory.Exists(_path)) {
					result = false;
				}
				if (_data != null) {
					result &= _data.HaveSelection;
				}
				return result;
			}
		}

		/// <summary>
		/// Obtient les informations de la nuit.
		/// </summary>
		public NightInfoDataModel NightData {
			get { return _nightData; }
		}

		/// <summary>
		/// Obtient la commande de selection totale.
		/// </summary>
		public ICommand SelectAllCommand {
			get { return _selectAllCommand!; }
		}
		/// <summary>
		/// Obtient la commande d'inversion de la selection.
		/// </summary>
		public ICommand SelectInvertCommand {
			get { return _selectInvertCommand!; }
		}

		/// <summary>
		/// Modifie l'identification de l'import de façon inteligente.
		/// </summary>
		public bool SmartImport {
			get {
				return _smartImport;
			}
			set {
				if (_smartImport != value) {
					_smartImport = value;
					OnPropertyChanged(nameof(SmartImport));
				}
			}
		}

		/// <summary>
		/// Obtient la commande de déselection totale.
		/// </summary>
		public ICommand UnselectAllCommand {
			get { return _unselectAllCommand!; }
		}

		#endregion

		#region Constructors

		public ImportSettingPopupViewModel(string? path) {
			_path = path!;
			 // Today's date with the time cut to midnight.
			 _date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
			_clearData = MainViewModel.Instance.Settings.ClearImport;
			_smartImport = MainViewModel.Instance.Settings.SmartImport;
			// This must be created before ExtractInfo runs, because the Date setter writes into
			// _nightData.
			_nightData = new NightInfoDataModel(new NightInfo() { Date = _date });
			

			// This is removed in OnDispose; otherwise the shared Sites collection keeps this popup
			// alive.
			MainViewModel.Instance.Source.Settings.Sites.CollectionChanged += OnSitesCollectionChanged;

			ExtractInfo();
		}

		#endregion


		/// <summary>
		/// Effectue une libération des resources utilisées par le modèle.
		/// </summary>
		protected override void OnDispose() {
			// Only the handler added in ExtractInfo for a real directory is detached here.
			if (Data != null) {
				Data.PropertyChanged -= OnDataPropertyChanged;
			}
			MainViewModel.Instance.Source.Settings.Sites.CollectionChanged -= OnSitesCollectionChanged;
		}

		/// <summary>
		/// Procède à l'initialistion des commandes.
		/// </summary>
		protected override void OnInitializeCommand() {
			_addSiteCommand = new RelayCommand(OnAddSiteCommandExecute);
			_directoryCommand = new RelayCommand(OnDirectoryCommandExecute);
			_selectAllCommand = new RelayCommand(OnSelectAllCommandExecute);
			_unselectAllCommand = new RelayCommand(OnUnselectAllCommandExecute);
			_selectInvertCommand = new RelayCommand(OnSelectInvertCommandExecute);
		}

		/// <summary>
		/// Réinitialse les états des touches.
		/// </summary>
		protected override void OnInitializeKeyStates() {
			_keyStates = new List<KeyState>();

			_keyStates.Add(new KeyState(Key.Escape, CancelCommand));
		}

		/// <summary>
		/// Valide les données de la page.
		/// </summary>
		protected override async void OnValidateCommandExecute(object parameter) {
			try {
				if (_clearData) {
					// With source deletion on, any answer other than Yes cancels and leaves the
					// popup open.
					var result = await CoreMVVM.ShowQuestion("Vous avez coché l'option de suppression des sources après import.\r\nEtes vous sûr de vouloir importer avec cette option ?", false);
					if(result != MessageBoxResult.Yes) {
						return;
					}
				}
				MainViewModel.Instance.PopupOpen<ImportPopupViewModel>(
					_data, _smartImport ? null : _date, _clearData, _nightData.GetData());
				// The popup closes only after the import popup opened without throwing.
				this.Close(true);
			}
			catch (Exception ex) {
				CoreMVVM.ShowError(ex);
			}
		}

		/// <summary>
		/// Effectue l'extraction des informations.
		/// </summary>
		private void ExtractInfo() {
			// The date is reset first, so a missing directory never keeps the date from an earlier
			// folder.
			this.Date = DateTime.Now;
			if (string.IsNullOrWhiteSpace(_path) || !Directory.Exists(_path)) {
				// For a missing directory, a model rooted at "C:\\" is used. Its PropertyChanged
				// is not subscribed, so its selection does not refresh IsValid.
				this.Data = new ASIAIRImportDataModel("C:\\");
				return;
			}
			this.Data = new ASIAIRImportDataModel(_path);
			this.Data.PropertyChanged += OnDataPropertyChanged;
			// HaveSelection can now be read, so validity is raised again.
			OnPropertyChanged(nameof(IsValid));
			// GetDate dereferences _data, so Data must be assigned before this call.
			this.Date = GetDate();
		}

		/// <summary>
		/// Obtient la date d'import par défaut a partir des données origine.
		/// </summary>
		private DateTime GetDate() {
			// Returns the earliest file date across all groups, starting from now. Dates later
			// than now never win, and with no dates the result is now. Files at 22:10 and 01:30
			// the next day give 22:10.
			DateTime result = DateTime.Now;

			if(_data!.Autorun != null) {
				if (_data.Autorun.Biases != null) {
					foreach (var d in _data.Autorun.Biases) {
						if (d.Date != null && d.Date < result) {
							result = d.Date.Value;
						}
					}
				}
				if (_data.Autorun.Darks != null) {
					foreach (var d in _data.Autorun.Darks) {
						if (d.Date != null && d.Date < result) {
							result = d.Date.Value;
						}
					}
				}
				if (_data.Autorun.Flats != null) {
					foreach (var d in _data.Autorun.Flats) {
						if (d.Date != null && d.Date < result) {
							result = d.Date.Value;
						}
					}
				}
				if (_data.Autorun.Lights != null) {
					foreach (var l in _data.Autorun.Lights) {
						foreach (var f in l.Files) {
							if(f.Date != null && f.Date < result) {
								result = f.Date.Value;
							}
						}
					}
				}
			}
			if (_data.Live != null) {
				if (_data.Live.Lights != null) {
					foreach (var l in _data.Live.Lights) {
						foreach (var f in l.Files) {
							if (f.Date != null && f.Date < result) {
								result = f.Date.Value;
							}
						}
					}
				}
			}
			if (_data.Preview != null) {
				if (_data.Preview.Lights != null) {
					foreach (var l in _data.Preview.Lights) {
						foreach (var f in l.Files) {
							if (f.Date != null && f.Date < result) {
								result = f.Date.Value;
							}
						}
					}
				}
			}
			if (_data.Plan != null) {
				if(_data.Plan.Biases != null) {
					foreach(var b in _data.Plan.Biases) {
						if(b.Date != null && b.Date < result) {
							result = b.Date.Value;
						}
					}
				}
				if (_data.Plan.Darks != null) {
					foreach (var b in _data.Plan.Darks) {
						if (b.Date != null && b.Date < result) {
							result = b.Date.Value;
						}
					}
				}
				if (_data.Plan.Flats != null) {
					foreach (var b in _data.Plan.Flats) {
						if (b.Date != null && b.Date < result) {
							result = b.Date.Value;
						}
					}
				}
				if(_data.Plan.Lights != null) {
					foreach(var l in _data.Plan.Lights) {
						foreach(var f in l.Files) {
							if(f.Date != null && f.Date < result) {
								result = f.Date.Value;
							}
						}
					}
				}
				if (_data.Plan.LightsMosaic != null) {
					foreach (var l in _data.Plan.LightsMosaic) {
						foreach (var f in l.Files) {
							if (f.Date != null && f.Date < result) {
								result = f.Date.Value;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Méthode appelée lors de l'execution de la commande d'ajout d'un site d'observation.
		/// </summary>
		private void OnAddSiteCommandExecute(object? parameter) {
			try {
				MainViewModel.Instance.PopupOpen<SiteCreatePopupViewModel>();
			}
			catch (Exception ex) {
				CoreMVVM.ShowError(ex);
			}

		}

		/// <summary>
		/// Méthode appelée lors d'un changement de donnée.
		/// </summary>
		private void OnDataPropertyChanged(object? sender, PropertyChangedEventArgs e) {
			// Only HaveSelection affects IsValid; other data changes are ignored here.
			if(e.PropertyName == nameof(ASIAIRImportDataModel.HaveSelection)) {
				OnPropertyChanged(nameof(IsValid));
			}
		}

		/// <summary>
		/// Méthode appelée lors de l'execution de la commande de sélection d'un répertoire.
		/// </summary>
		private void OnDirectoryCommandExecute(object? parameter) {
			try {
				var dlg = new System.Windows.Forms.FolderBrowserDialog();
				dlg.SelectedPath = _path;
				dlg.ShowNewFolderButton = true;
				dlg.ShowHiddenFiles = true;
				if(dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
					// The path must be set before ExtractInfo, which reads _path.
					DirectorySource = dlg.SelectedPath;
					ExtractInfo();
				}
			}
			catch (Exception ex) {
				CoreMVVM.ShowError(ex);
			}
		}

		/// <summary>
		/// Méthode appelée lors du changement de la collection des observatoires.
		/// </summary>
		private void OnSitesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
			try {
				// A newly added site, such as one from the add-site popup, becomes the night's
				// site. Only the first new item is used, and removals are ignored.
				if (e.NewItems != null && e.NewItems.Count > 0) {
					NightData.Site = (e.NewItems[0] as ObservationSiteDataModel);
				}
			}
			catch(Exception ex) {
				CoreMVVM.ShowError(ex);
			}
		}

		/// <summary>
		/// Méthode appelée lors de l'exectution de l'inversion de la sélection.
		/// </summary>
		private void OnSelectInvertCommandExecute(object? parameter) {
			try {
				// _data is never null after construction, because ExtractInfo always assigns it.
				_data!.SetSelection(SelectionModes.Invert);
			}
			catch (Exception ex) {
				CoreMVVM.ShowError(ex);
			}
		}

		/// <summary>
		/// Méthode appelée lors de l'execution de la commande de selection total.
		/// </summary>
		private void OnSelectAllCommandExecute(object? parameter) {
			try {
				_data!.SetSelection(SelectionModes.All);
			}
			catch (Exception ex) {
				CoreMVVM.ShowError(ex);
			}
		}

		/// <summary>
		/// Méthode appelée lors de l'execution de la commande de déselection total.
		/// </summary>
		private void OnUnselectAllCommandExecute(object? parameter) {
			try {
				_data!.SetSelection(SelectionModes.None);
			}
			catch (Exception ex) {
				CoreMVVM.ShowError(ex);
			}
		}
	}
}
