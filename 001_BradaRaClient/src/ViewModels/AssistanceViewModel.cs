/*
 * Backs an assistance screen with three outgoing flows (bug report, evolution request, telemetry)
 * and a scan-and-correct diagnostic that compares the database records with the files stored under
 * Settings.PathAstro. Each command runs on the UI thread: it validates input, calls LoadingStart
 * and starts a background thread. The worker does the file and network work and always calls
 * LoadingEnd in its finally block, pushing UI-bound changes through CoreMVVM.SafeUIDispatch. A
 * scan builds a fresh list of DiagnosticItemDataModel entries and publishes it as Repport, which
 * the correct command later walks. The attachment lists are shared between the add and remove
 * commands and the send workers.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels;

// Assistance view model
public sealed class AssistanceViewModel : BaseViewModel {

	// Private
	private Boolean _isLogs;
	/// <summary>
	/// True only after a scan that found at least one item. It is cleared when a new scan starts
	/// and after a correction.
	/// </summary>
	private Boolean _isCorrection;
	private String _bugDescription;
	private String _evolDescription;
	private String _telemetryDescription;
	/// <summary>
	/// Full paths picked in the file dialog. Add does not check for duplicates, and the send
	/// workers copy each file by its name alone, so two paths with the same file name overwrite
	/// each other in the staging folder.
	/// </summary>
	private ObservableCollection<String> _bugAttachments;
	private ObservableCollection<String> _evolAttachments;
	/// <summary>
	/// Null until a scan completes. It is replaced with a new collection rather than refilled, so
	/// bindings are notified through the Repport setter.
	/// </summary>
	private ObservableCollection<DiagnosticItemDataModel> _repport;

	// Commands
	private RelayCommand _backCommand;
	private RelayCommand _bugAddFileCommand;
	private RelayCommand _bugSendCommand;
	private RelayCommand _evolAddFileCommand;
	private RelayCommand _evolSendCommand;
	private RelayCommand _telemetrySendCommand;
	private RelayCommand _scanCommand;
	private RelayCommand _correctCommand;
	private RelayCommand<String> _bugRemoveFileCommand;
	private RelayCommand<String> _evolRemoveFileCommand;

	// Binder
	public ICommand BackCommand => _backCommand;
	public ICommand BugAddFileCommand => _bugAddFileCommand;
	public ObservableCollection<String> BugAttachments => _bugAttachments;
	/// <summary>
	/// Like the other setters below, it raises PropertyChanged only when the value actually
	/// differs, so assigning the same text twice notifies once.
	/// </summary>
	public String BugDescription { get => _bugDescription; set { if (_bugDescription != value) { _bugDescription = value; OnPropertyChanged(nameof(BugDescription)); } } }
	public ICommand BugRemoveFileCommand => _bugRemoveFileCommand;
	public ICommand BugSendCommand => _bugSendCommand;
	public ICommand EvolAddFileCommand => _evolAddFileCommand;
	public ICommand CorrectCommand => _correctCommand;
	public ObservableCollection<String> EvolAttachments => _evolAttachments;
	public String EvolDescription { get => _evolDescription; set { if (_evolDescription != value) { _evolDescription = value; OnPropertyChanged(nameof(EvolDescription)); } } }
	public ICommand EvolRemoveFileCommand => _evolRemoveFileCommand;
	public ICommand EvolSendCommand => _evolSendCommand;
	public Boolean IsCorrection { get => _isCorrection; set { if (_isCorrection != value) { _isCorrection = value; OnPropertyChanged(nameof(IsCorrection)); } } }
	/// <summary>
	/// Reflects whether a Logs folder exists under RootPath. It is set to false after telemetry is
	/// sent, because that worker deletes the folder.
	/// </summary>
	public Boolean IsLogs { get => _isLogs; set { if (_isLogs != value) { _isLogs = value; OnPropertyChanged(nameof(IsLogs)); } } }
	/// <summary>
	/// Assigning a new collection is the only way the view learns of a new report. Items added to
	/// an already published collection raise only collection events.
	/// </summary>
	public ObservableCollection<DiagnosticItemDataModel> Repport { get => _repport; set { if (_repport != value) { _repport = value; OnPropertyChanged(nameof(Repport)); } } }
	public ICommand ScanCommand => _scanCommand;
	public String TelemetryDescription { get => _telemetryDescription; set { if (_telemetryDescription != value) { _telemetryDescription = value; OnPropertyChanged(nameof(TelemetryDescription)); } } }
	public ICommand TelemetrySendCommand => _telemetrySendCommand;

	// Constructor
	public AssistanceViewModel() {

		// Init
		_isCorrection = false;
		// This is the same RootPath/Logs folder that StartBugSend and StartTelemetrySend use as a
		// staging area and then delete.
		_isLogs = Directory.Exists(Path.Combine(MasterViewModel.RootPath, "Logs"));
		// A null description fails the length check in the send commands, so nothing can be sent
		// until the user types.
		_bugDescription = null;
		_bugAttachments = [];
		_evolDescription = null;
		_evolAttachments = [];
	}

	// Commands
	protected override void OnInitializeCommand() {
		// OnInitializeKeyStates captures _backCommand, so that hook relies on these fields already
		// being set.
		_backCommand = new RelayCommand(OnBackCommandExecute);
		_bugAddFileCommand = new RelayCommand(OnBugAddFileCommandExecute);
		_bugSendCommand = new RelayCommand(OnBugSendCommandExecute);
		// The generic commands receive the attachment path bound to the item being removed.
		_bugRemoveFileCommand = new RelayCommand<String>(OnBugRemoveFileCommandExecute);
		_telemetrySendCommand = new RelayCommand(OnTelemetrySendCommandExecute);
		_evolAddFileCommand = new RelayCommand(OnEvolAddFileCommandExecute);
		_evolSendCommand = new RelayCommand(OnEvolSendCommandExecute);
		_evolRemoveFileCommand = new RelayCommand<String>(OnEvolRemoveFileCommandExecute);
		_scanCommand = new RelayCommand(OnScanCommandExecute);
		_correctCommand = new RelayCommand(OnCorrectCommandExecute);
	}

	// KeyState
	protected override void OnInitializeKeyStates() {
		// Escape triggers the same navigation as the back button.
		_keyStates = [
			new KeyState(Key.Escape, _backCommand)
		];
	}

	// BackCommand 
	private void OnBackCommandExecute(object parameter) {
		// Navigation replaces the main content with a new HomeViewModel. This instance, and any
		// unsent description or attachments, is no longer shown.
		try {

			// Redirect
			MainViewModel.Instance.Content = new HomeViewModel();

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		}
	}
	// BugAddFileCommand
	private void OnBugAddFileCommandExecute(object parameter) {
		try {

			// Check
			OpenFileDialog dialog = new();
			dialog.Title = "Ajouter un fichier joint...";
			dialog.Filter = "Tous les fichiers (*.*)|*.*";
			// ShowDialog returns a nullable bool, and only an explicit true adds the file.
			// Cancelling or closing the dialog leaves the list unchanged.
			if (dialog.ShowDialog() == true) {
				_bugAttachments.Add(dialog.FileName);
			}

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		}
	}

	// BugRemoveFileCommand
	private void OnBugRemoveFileCommandExecute(String parameter) {
		// Remove deletes the first entry equal to the path. A path that is not in the list is a
		// no-op.
		try {

			// Remove
			_bugAttachments.Remove(parameter);

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		}
	}

	// BugSendCommand
	private void OnBugSendCommandExecute(object parameter) {
		// The check rejects null, whitespace-only, or text shorter than 20 characters. For
		// example, a 19-character description shows the message and returns before any loading
		// state starts. Length counts spaces, so 18 letters plus two spaces pass.
		try {

			// Check
			if (String.IsNullOrWhiteSpace(_bugDescription) || _bugDescription.Length < 20) {
				CoreMVVM.ShowInformation("Veuillez saisir une description complète et détaillé pour le bug d'au moins 20 caractères.");
				return;
			}

			// Start
			MainViewModel.Instance.LoadingStart();
			new Thread(StartBugSend) { IsBackground = true }.Start();

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		}
	}

	// CorrectCommand
	private void OnCorrectCommandExecute(object parameter) {
		// Correction acts on whatever Repport currently holds. ProcessCorrection skips the fixes
		// when it is null but still updates the UI.
		try {

			// Process
			MainViewModel.Instance.LoadingStart();
			new Thread(ProcessCorrection) { IsBackground = true }.Start();

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		}
	}

	// EvolAddFileCommand
	private void OnEvolAddFileCommandExecute(object parameter) {
		try {

			// Check
			OpenFileDialog dialog = new();
			dialog.Title = "Ajouter un fichier joint...";
			dialog.Filter = "Tous les fichiers (*.*)|*.*";
			if (dialog.ShowDialog() == true) {
				_evolAttachments.Add(dialog.FileName);
			}

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		}
	}

	// EvolRemoveFileCommand
	private void OnEvolRemoveFileCommandExecute(String parameter) {
		try {

			// Remove
			_evolAttachments.Remove(parameter);

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		}
	}

	// EvolSendCommand
	private void OnEvolSendCommandExecute(object parameter) {
		try {

			// Check
			if (String.IsNullOrWhiteSpace(_evolDescription) || _evolDescription.Length < 20) {
				// Same 20-character rule as the bug report.
				CoreMVVM.ShowInformation("Veuillez saisir une description complète et détaillé pour la demande d'évolution d'au moins 20 caractères.");
				return;
			}

			// Start
			MainViewModel.Instance.LoadingStart();
			// StartEvolSend reads _evolDescription and _evolAttachments directly from this thread.
			new Thread(StartEvolSend) { IsBackground = true }.Start();

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		}
	}

	// ScanCommand
	private void OnScanCommandExecute(object parameter) {
		try {

			// Process
			MainViewModel.Instance.LoadingStart();
			// Clearing the previous report and disabling correction first means the view shows no
			// stale results while ProcessScan runs.
			Repport = null;
			IsCorrection = false;
			new Thread(ProcessScan) { IsBackground = true }.Start();

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		}
	}

	// TelemetrySendCommand
	private void OnTelemetrySendCommandExecute(object parameter) {
		try {

			// Start
			MainViewModel.Instance.LoadingStart();
			// Unlike the bug and evolution flows, this one needs no user input before starting.
			new Thread(StartTelemetrySend) { IsBackground = true }.Start();

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		}
	}

	// Process
	private async void ProcessCorrection() {

		// Each report item applies its own fix through Correct. Afterwards DeleteEmptyDir is
		// called on each category root under PathAstro, so folders left empty by removed files can
		// be cleaned up.
		try {

			// Data correction
			if (_repport != null) {
				foreach (DiagnosticItemDataModel diag in _repport) {
					diag.Correct();
				}
				// Clean directory
				SyncEngine engine = new();
				engine.DeleteEmptyDir(Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Dark"), false);
				engine.DeleteEmptyDir(Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Bias"), false);
				engine.DeleteEmptyDir(Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Dark"), false);
				engine.DeleteEmptyDir(Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Flat"), false);
				engine.DeleteEmptyDir(Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Global"), false);
				engine.DeleteEmptyDir(Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Light"), false);
				engine.DeleteEmptyDir(Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Result"), false);
			}

			// Update UI
			await CoreMVVM.SafeUIDispatchAsync(() => {
				// The collection is captured before Repport is nulled, so Clear still reaches the
				// old list. This runs on the UI thread because the view is bound to it.
				ObservableCollection<DiagnosticItemDataModel> report = Repport;
				Repport = null;
				IsCorrection = false;
				report.Clear();
			});

			// Notification
			MainViewModel.Instance.Notification("Correction des problèmes", "Les problèmes de la base de donnée ont été corrigés.");

		} catch (Exception ex) {
			// Any failure, including one from an individual Correct call, stops the remaining
			// fixes and is shown to the user.
			CoreMVVM.ShowError(ex);
		} finally {
			// Runs on every path, so the loading state started by OnCorrectCommandExecute is
			// always closed.
			MainViewModel.Instance.LoadingEnd();
		}
	}

	/// <summary>
	/// Adds one DB item per empty target, then one per empty night. Targets are listed first in the
	/// report, and each item keeps the database object in Data for Correct.
	/// </summary>
	private void ProcessEmptyNightAndTarget(ObservableCollection<DiagnosticItemDataModel> repport) {

		// Empty night
		foreach (DataTarget target in MainViewModel.Instance.Source.Commands.FindEmptyTarget()) {

			// Empty target
			DiagnosticItemDataModel item = new();
			// The long date format uses the current culture for day and month names.
			item.Description = "DB - Cible d'une nuit vide : " + target.Name + " (" + target.Night.Date.ToString("dddd dd MMMM yyyy") + ")";
			item.Type = ReportType.DBTargetEmpty;
			item.Data = target;
			repport.Add(item);

		}
		foreach (DataNight night in MainViewModel.Instance.Source.Commands.FindEmptyNight()) {

			// Empty night
			DiagnosticItemDataModel item = new();
			item.Description = "DB - Nuit vide : " + night.Date.ToString("dddd dd MMMM yyyy");
			item.Type = ReportType.DBNightEmpty;
			item.Data = night;
			repport.Add(item);

		}
	}

	/// <summary>
	/// For each record of every file category, rebuilds the path where the file is expected under
	/// PathAstro and reports a record whose file is absent. Data holds the database record.
	/// Calibration files follow Category/yyyy/yyyy-MM-dd/NightID/File. For example, a bias of night
	/// 12 is expected at Bias/&lt;year&gt;/&lt;year-month-day&gt;/12/&lt;File&gt;.
	/// </summary>
	private void ProcessFileInDb(ObservableCollection<DiagnosticItemDataModel> repport) {

		// Checking BIAS 
		foreach (DataFileBias file in MainViewModel.Instance.Source.Commands.DiagnosticFileBiasList()) {

			// Checking BIAS 
			if (!File.Exists(Path.Combine([MainViewModel.Instance.Settings.PathAstro, "Bias", file.Night.Date.ToString("yyyy"),
				file.Night.Date.ToString("yyyy-MM-dd"), file.Night.ID.ToString(), file.File]))) {

				// BIAS missing
				DiagnosticItemDataModel item = new();
				// Reached only when File.Exists returns false, which also happens when the path
				// cannot be accessed.
				item.Description = "DB - Fichier BIAS manquant : " + file.File;
				item.Type = ReportType.FileMisssingBias;
				// The record object is stored here, whereas ProcessFileNotInDb stores a path
				// string in Data.
				item.Data = file;
				repport.Add(item);

			}
		}

		// Checking DARK 
		foreach (DataFileDark file in MainViewModel.Instance.Source.Commands.DiagnosticFileDarkList()) {

			// Checking DARK 
			if (!File.Exists(Path.Combine([MainViewModel.Instance.Settings.PathAstro, "Dark", file.Night.Date.ToString("yyyy"),
				file.Night.Date.ToString("yyyy-MM-dd"), file.Night.ID.ToString(), file.File]))) {

				// DARK missing
				DiagnosticItemDataModel item = new();
				// Dark files use the same night-based layout as bias files, under the Dark folder.
				item.Description = "DB - Fichier DARK manquant : " + file.File;
				item.Type = ReportType.FileMisssingDark;
				item.Data = file;
				repport.Add(item);

			}
		}

		// Checking FLAT 
		foreach (DataFileFlat file in MainViewModel.Instance.Source.Commands.DiagnosticFileFlatList()) {

			// Checking FLAT 
			if (!File.Exists(Path.Combine([MainViewModel.Instance.Settings.PathAstro, "Flat", file.Night.Date.ToString("yyyy"),
				file.Night.Date.ToString("yyyy-MM-dd"), file.Night.ID.ToString(), file.File]))) {

				// FLAT missing
				DiagnosticItemDataModel item = new();
				// Flat files use the same night-based layout, under the Flat folder.
				item.Description = "DB - Fichier FLAT manquant : " + file.File;
				item.Type = ReportType.FileMisssingFlat;
				item.Data = file;
				repport.Add(item);

			}
		}

		// Checking LIGHT 
		foreach (DataFileLight file in MainViewModel.Instance.Source.Commands.DiagnosticFileLightList()) {

			// Info
			DataTargetInfo info = MainViewModel.Instance.Source.Commands.DiagnosticTargetInfo(file.Target.Name);

			// Checking LIGHT 
			if (!File.Exists(Path.Combine([MainViewModel.Instance.Settings.PathAstro, "Light", info.CatalogName, info.ID,
				file.Target.Night.Date.ToString("yyyy"), file.Target.Night.Date.ToString("yyyy-MM-dd"), file.Target.Night.ID.ToString(), file.File]))) {

				// LIGHT missing
				DiagnosticItemDataModel item = new();
				// Light files sit under Light/CatalogName/ID/yyyy/yyyy-MM-dd/NightID/File.
				// CatalogName and ID come from a DiagnosticTargetInfo lookup by target name, done
				// once per file.
				item.Description = "DB - Fichier LIGHT manquant : " + file.File;
				item.Type = ReportType.FileMisssingLight;
				item.Data = file;
				repport.Add(item);

			}
		}

		// Checking MOSAIC 
		foreach (DataFileMosaic file in MainViewModel.Instance.Source.Commands.DiagnosticFileMosaicList()) {

			// Info
			DataTargetInfo info = MainViewModel.Instance.Source.Commands.DiagnosticTargetInfo(file.Target.Name);

			// Checking LIGHT 
			if (!File.Exists(Path.Combine([MainViewModel.Instance.Settings.PathAstro, "Light", info.CatalogName, info.ID,
				file.Target.Night.Date.ToString("yyyy"), file.Target.Night.Date.ToString("yyyy-MM-dd"), file.Target.Night.ID.ToString(),
				file.PosX.ToString() + "-" + file.PosY.ToString(), file.File]))) {

				// MOSAIC missing
				DiagnosticItemDataModel item = new();
				// Mosaic tiles add a PosX-PosY folder inside the night folder. For example, PosX 2
				// and PosY 3 give .../NightID/2-3/File, and ProcessFileNotInDb relies on this dash
				// to tell mosaics from lights.
				item.Description = "DB - Fichier MOSAIC manquant : " + file.File;
				item.Type = ReportType.FileMisssingMosaic;
				item.Data = file;
				repport.Add(item);

			}
		}

		// Checking GLOBAL BIAS
		foreach (DataGlobalBias file in MainViewModel.Instance.Source.Commands.DiagnosticGlobalBiasList()) {

			// Checking GLOBAL BIAS 
			if (!File.Exists(Path.Combine([MainViewModel.Instance.Settings.PathAstro, "Global", "Bias", file.EquipmentID.ToString(), file.File]))) {

				// GLOBAL BIAS missing
				DiagnosticItemDataModel item = new();
				// Global calibration files are grouped by equipment: Global/Bias/EquipmentID/File.
				item.Description = "DB - Fichier BIAS GLOBAL manquant : " + file.File;
				item.Type = ReportType.FileMisssingGlobalBias;
				item.Data = file;
				repport.Add(item);

			}
		}

		// Checking GLOBAL DARK
		foreach (DataGlobalDark file in MainViewModel.Instance.Source.Commands.DiagnosticGlobalDarkList()) {

			// Checking GLOBAL DARK 
			if (!File.Exists(Path.Combine([MainViewModel.Instance.Settings.PathAstro, "Global", "Dark", file.EquipmentID.ToString(), file.File]))) {

				// GLOBAL DARK missing
				DiagnosticItemDataModel item = new();
				// Same equipment-based layout, under Global/Dark.
				item.Description = "DB - Fichier DARK GLOBAL manquant : " + file.File;
				item.Type = ReportType.FileMisssingGlobalDark;
				item.Data = file;
				repport.Add(item);

			}
		}

		// Checking RESULT
		foreach (DataResult file in MainViewModel.Instance.Source.Commands.DiagnosticResultAll()) {

			// Info
			DataTargetInfo info = MainViewModel.Instance.Source.Commands.DiagnosticTargetInfo(file.Target);

			// Checking RESULT 
			if (!File.Exists(Path.Combine([MainViewModel.Instance.Settings.PathAstro, "Result", info.CatalogName, info.ID, file.File]))) {

				// RESULT missing
				DiagnosticItemDataModel item = new();
				// Results use Result/CatalogName/ID/File. The target info is looked up from
				// file.Target directly rather than through a night.
				item.Description = "DB - Fichier RESULT manquant : " + file.File;
				item.Type = ReportType.FileMisssingResult;
				item.Data = file;
				repport.Add(item);

			}
		}
	}

	/// <summary>
	/// Works in the opposite direction from ProcessFileInDb: it enumerates every file, recursively,
	/// under each category folder and reports those with no matching record. A category folder that
	/// does not exist is skipped. Lookups use the file name only, so a file counts as referenced if
	/// any record of that category has the same name, whatever folder it sits in.
	/// </summary>
	private void ProcessFileNotInDb(ObservableCollection<DiagnosticItemDataModel> repport) {

		// BIAS
		string path = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Bias");
		// Directory.GetFiles with AllDirectories returns the whole tree at once, so very large
		// folders are fully listed before checking begins.
		if (Directory.Exists(path)) {

			// Exist
			foreach (String file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories)) {

				// Fichier
				String filename = Path.GetFileName(file);
				// A null detail means no record of this category carries that file name.
				if (MainViewModel.Instance.Source.Commands.FileBiasDetailByFile(filename) == null) {

					// File not Referenced
					DiagnosticItemDataModel item = new();
					item.Description = "SOURCE - Fichier BIAS non référencé : " + Path.GetFileName(filename);
					item.Type = ReportType.FileNotReferencedBias;
					// Data is the full path on disk, giving Correct the location of the
					// unreferenced file.
					item.Data = file;
					repport.Add(item);

				}
			}
		}

		// DARK
		path = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Dark");
		if (Directory.Exists(path)) {

			// Exist
			foreach (String file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories)) {

				// Fichier
				String filename = Path.GetFileName(file);
				if (MainViewModel.Instance.Source.Commands.FileDarkDetailByFile(filename) == null) {

					// File not Referenced
					DiagnosticItemDataModel item = new();
					item.Description = "SOURCE - Fichier DARK non référencé : " + Path.GetFileName(filename);
					item.Type = ReportType.FileNotReferencedDark;
					item.Data = file;
					repport.Add(item);

				}
			}
		}

		// FLAT
		path = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Flat");
		if (Directory.Exists(path)) {

			// Exist
			foreach (String file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories)) {

				// Fichier
				String filename = Path.GetFileName(file);
				if (MainViewModel.Instance.Source.Commands.FileFlatDetailByFile(filename) == null) {

					// File not Referenced
					DiagnosticItemDataModel item = new();
					item.Description = "SOURCE - Fichier FLAT non référencé : " + Path.GetFileName(filename);
					item.Type = ReportType.FileNotReferencedFlat;
					item.Data = file;
					repport.Add(item);

				}
			}
		}

		// LIGHT
		path = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Light");
		// Lights and mosaic tiles share the Light tree and are told apart by their parent folder.
		if (Directory.Exists(path)) {

			// Exist
			foreach (String file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories)) {

				// Fichier
				String filename = Path.GetFileName(file);

				// Verif si Mosaic
				String[] directoryNames = Path.GetDirectoryName(file).Split(Path.DirectorySeparatorChar);
				// A tile's parent folder is PosX-PosY, so a dash after the first character marks a
				// mosaic. For example, .../12/2-3/a.fits has parent "2-3" (dash at index 1), while
				// .../12/a.fits has parent "12" (no dash), so it is a light. Date folders also
				// contain dashes, but files sit below the night-ID folder.
				if (directoryNames[^1].IndexOf("-") > 0) {

					// Verif
					if (MainViewModel.Instance.Source.Commands.FileMosaicDetailByFile(filename) == null) {

						// File not Referenced
						DiagnosticItemDataModel item = new();
						item.Description = "SOURCE - Fichier MOSAIC non référencé : " + Path.GetFileName(filename);
						item.Type = ReportType.FileNotReferencedMosaic;
						item.Data = file;
						repport.Add(item);

					}

				} else {

					// Verif
					if (MainViewModel.Instance.Source.Commands.FileLightDetailByFile(filename) == null) {

						// File not Referenced
						DiagnosticItemDataModel item = new();
						item.Description = "SOURCE - Fichier LIGHT non référencé : " + Path.GetFileName(filename);
						item.Type = ReportType.FileNotReferencedLight;
						item.Data = file;
						repport.Add(item);

					}
				}
			}
		}

		// GLOBAL - BIAS
		path = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Global", "Bias");
		// Only Global/Bias and Global/Dark are walked, so files placed directly in Global or in
		// other subfolders of it are not checked.
		if (Directory.Exists(path)) {

			// Exist
			foreach (String file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories)) {

				// Fichier
				String filename = Path.GetFileName(file);
				if (MainViewModel.Instance.Source.Commands.GlobalBiasDetailByFile(filename) == null) {

					// File not Referenced
					DiagnosticItemDataModel item = new();
					item.Description = "SOURCE - Fichier GLOBAL BIAS non référencé : " + Path.GetFileName(filename);
					item.Type = ReportType.FileNotReferencedGlobalBias;
					item.Data = file;
					repport.Add(item);

				}
			}
		}

		// GLOBAL - DARK
		path = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Global", "Dark");
		if (Directory.Exists(path)) {

			// Exist
			foreach (String file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories)) {

				// Fichier
				String filename = Path.GetFileName(file);
				if (MainViewModel.Instance.Source.Commands.GlobalDarkDetailByFile(filename) == null) {

					// File not Referenced
					DiagnosticItemDataModel item = new();
					item.Description = "SOURCE - Fichier GLOBAL DARK non référencé : " + Path.GetFileName(filename);
					item.Type = ReportType.FileNotReferencedGlobalDark;
					item.Data = file;
					repport.Add(item);

				}
			}
		}

		// RESULT
		path = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Result");
		// Result files are matched by name only, like the other categories.
		if (Directory.Exists(path)) {

			// Exist
			foreach (String file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories)) {

				// Fichier
				String filename = Path.GetFileName(file);
				if (MainViewModel.Instance.Source.Commands.ResultDetailByFile(filename) == null) {

					// File not Referenced
					DiagnosticItemDataModel item = new();
					item.Description = "SOURCE - Fichier RESULT non référencé : " + Path.GetFileName(filename);
					item.Type = ReportType.FileNotReferencedResult;
					item.Data = file;
					repport.Add(item);
				}
			}
		}
	}

	/// <summary>
	/// Flags results whose extension is not one of five image types. ToLower makes the match
	/// case-insensitive: "M31.JPG" passes while "m31.tif" is reported. A file with no extension
	/// yields an empty string and is also reported.
	/// </summary>
	private void ProcessInvalidResult(ObservableCollection<DiagnosticItemDataModel> repport) {
		foreach (DataResult result in MainViewModel.Instance.Source.Commands.ResultList()) {
			string ext = Path.GetExtension(result.File).ToLower();
			if (ext != ".png" && ext != ".jpg" && ext != ".jpeg" && ext != ".bmp" && ext != ".gif") {
				DiagnosticItemDataModel item = new();
				item.Description = "DB - Fichier RESULT invalide (extension) : " + result.File;
				item.Type = ReportType.DBResultInvalid;
				item.Data = result;
				repport.Add(item);
			}
		}
	}

	/// <summary>
	/// Runs on the scan thread and builds the report in a local collection. The order of the four
	/// passes sets the order of the items: missing files, unreferenced files, empty nights and
	/// targets, then invalid results.
	/// </summary>
	private async void ProcessScan() {

		try {

			// Init
			ObservableCollection<DiagnosticItemDataModel> repport = [];

			// Checking file DB
			ProcessFileInDb(repport);
			ProcessFileNotInDb(repport);
			ProcessEmptyNightAndTarget(repport);
			ProcessInvalidResult(repport);

			// Refresh UI
			Repport = repport;

			// Update UI
			await CoreMVVM.SafeUIDispatchAsync(() => {
				// IsCorrection is set on the UI thread and read just below to choose which
				// notification to show.
				IsCorrection = _repport.Count > 0;
			});

			// Notification
			if (IsCorrection) {
				MainViewModel.Instance.Notification("Diagnostic de la base de donnée", "Des problèmes ont été détectés dans la base de donnée, vous pouvez tenter de les corriger.");
			} else {
				MainViewModel.Instance.Notification("Diagnostic de la base de donnée", "Aucun problème détecté dans la base de donnée.");
			}
		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		} finally {
			// Closes the loading state even when a database query or file enumeration throws.
			MainViewModel.Instance.LoadingEnd();
		}
	}

	/// <summary>
	/// Stages a copy of Datas.db and the attachments in RootPath/Logs alongside any existing logs,
	/// and packages that folder to get an id. It then sends the description and the licence email
	/// under that id and deletes the whole folder.
	/// </summary>
	private void StartBugSend() {
		try {

			// Init
			string tempPath = Path.Combine(MasterViewModel.RootPath, "Logs");
			// CreateDirectory is needed for the database copy when no logs were ever written.
			if (!Directory.Exists(tempPath)) {
				Directory.CreateDirectory(tempPath);
			}

			// Copy dB
			File.Copy(Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Datas.db"), Path.Combine(tempPath, "Datas.db"), true);

			// Copy attachments
			foreach (string att in _bugAttachments) {
				// Overwrite is true, so an attachment named like an existing log or Datas.db
				// replaces it in the package.
				File.Copy(att, Path.Combine(tempPath, Path.GetFileName(att)), true);
			}

			// Archive logs
			Guid guid = Telemetry.PackageAndSendLogs(tempPath);

			// Clean attachments from temp
			foreach (string att in _bugAttachments) {
				// Attachments are deleted only after packaging, leaving the folder with the logs
				// and database copy until the final delete.
				string dest = Path.Combine(tempPath, Path.GetFileName(att));
				if (File.Exists(dest)) {
					File.Delete(dest);
				}
			}

			// Send mail
			Telemetry.SendMailBug(guid, _bugDescription, MainViewModel.Instance.LicenceManager.Licence.Email);

			// Clean
			if (Directory.Exists(tempPath)) {
				// The recursive delete removes the log files as well as the staged copies.
				Directory.Delete(tempPath, true);
			}

			// Notification
			MainViewModel.Instance.Notification("Déclarer un problème", "Les informations de télémétrie ainsi que votre description ont été envoyés avec succès !");

			// Update UI
			CoreMVVM.SafeUIDispatch(() => {
				// Cleared on the UI thread because the attachment list and description are bound
				// to the view.
				_bugAttachments.Clear();
				BugDescription = null;
			});

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		} finally {
			MainViewModel.Instance.LoadingEnd();
		}
	}

	/// <summary>
	/// Uses a separate RootPath/Evols staging folder, so log files are never included with an
	/// evolution request.
	/// </summary>
	private void StartEvolSend() {
		try {

			// Init
			string tempPath = Path.Combine(MasterViewModel.RootPath, "Evols");
			if (!Directory.Exists(tempPath)) {
				Directory.CreateDirectory(tempPath);
			}

			// Copy attachments
			foreach (string att in _evolAttachments) {
				File.Copy(att, Path.Combine(tempPath, Path.GetFileName(att)), true);
			}

			// Archive logs
			Guid guid = Guid.NewGuid();
			// Without attachments nothing is packaged, and the mail is sent with the freshly
			// generated random id instead.
			if (_evolAttachments.Count > 0) {
				guid = Telemetry.PackageAndSendEvols(tempPath);
			}

			// Send mail
			Telemetry.SendMailEvol(guid, _evolDescription, MainViewModel.Instance.LicenceManager.Licence.Email);

			// Clean
			if (Directory.Exists(tempPath)) {
				// Removes the staged attachment copies. The user's original files are untouched.
				Directory.Delete(tempPath, true);
			}

			// Notification
			MainViewModel.Instance.Notification("Demande d'évolution", "La demande d'évolution a été envoyée avec succès !");

			// Update UI
			CoreMVVM.SafeUIDispatch(() => {
				_evolAttachments.Clear();
				EvolDescription = null;
			});

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		} finally {
			MainViewModel.Instance.LoadingEnd();
		}
	}

	/// <summary>
	/// Sends the logs and a copy of Datas.db without a description. The package id returned by
	/// PackageAndSendLogs is passed straight to the telemetry mail.
	/// </summary>
	private void StartTelemetrySend() {
		try {

			// Init
			string tempPath = Path.Combine(MasterViewModel.RootPath, "Logs");
			if (!Directory.Exists(tempPath)) {
				Directory.CreateDirectory(tempPath);
			}

			// Copy dB
			File.Copy(Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Datas.db"), Path.Combine(tempPath, "Datas.db"), true);

			// Archive logs
			Telemetry.SendMailTelemetry(Telemetry.PackageAndSendLogs(tempPath), MainViewModel.Instance.LicenceManager.Licence.Email);

			// Clean
			if (Directory.Exists(tempPath)) {
				// Deleting RootPath/Logs removes the logs just sent, which is why IsLogs is turned
				// off below.
				Directory.Delete(tempPath, true);
			}

			// Notification
			MainViewModel.Instance.Notification("Envoi de la télémétrie", "La télémétrie à été envoyé avec succès !");

			// Update UI
			CoreMVVM.SafeUIDispatch(() => {
				// Matches the deleted folder so the view stops offering a telemetry send.
				IsLogs = false;
			});

		} catch (Exception ex) {
			CoreMVVM.ShowError(ex);
		} finally {
			MainViewModel.Instance.LoadingEnd();
		}
	}
}
