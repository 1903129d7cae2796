using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.Models;
using ReferentialManager = BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.ViewModels.ControlModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;
using BradaRa.Common.SourceData;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
	/// <summary>
	/// ViewModel de la page liste des nuits.
	/// </summary>
	public sealed class NightsViewModel : BaseViewModel
	{
		/// <summary>
		/// Filtre en cours de la page.
		/// </summary>
		private FilterDataModel _filter;

		/// <summary>
		/// Modele de controle du filtre en cours.
		/// </summary>
		private FilterControlModel _filterControl;

		/// <summary>
		/// Model de controle de la pagination en cours.
		/// </summary>
		private PaginationControlModel _pagination;

		/// <summary>
		/// Résumé en cours de la page.
		/// </summary>
		private SourceNightSummaryDataModel _summary;

		/// <summary>
		/// Liste des nuits en cours de la page.
		/// </summary>
		private List<SourceNightDataModel> _nights;

		/// <summary>
		/// Command: Retour.
		/// </summary>
		private RelayCommand _backCommand;

		/// <summary>
		/// Command: Import.
		/// </summary>
		private RelayCommand _importCommand;

		/// <summary>
		/// Command: Ajouter a la galerie.
		/// </summary>
		private RelayCommand<SourceNightDataModel> _galleryAddCommand;

		/// <summary>
		/// Command: Fusionner.
		/// </summary>
		private RelayCommand<SourceNightDataModel> _mergeCommand;

		/// <summary>
		/// Command: Exporter le travail.
		/// </summary>
		private RelayCommand<SourceNightDataModel> _workExportCommand;

		/// <summary>
		/// Command: Modifier.
		/// </summary>
		private RelayCommand<SourceNightDataModel> _modifyCommand;

		/// <summary>
		/// Command: Supprimer.
		/// </summary>
		private RelayCommand<SourceNightDataModel> _deleteCommand;

		/// <summary>
		/// Command: Vérification d'image.
		/// </summary>
		private RelayCommand<SourceNightDataModel> _verifyCommand;

		/// <summary>
		/// Command: Retour
		/// </summary>
		public ICommand BackCommand => _backCommand;

		/// <summary>
		/// Command: Supprimer.
		/// </summary>
		public ICommand DeleteCommand => _deleteCommand;

		/// <summary>
		/// Modele de controle de filtre.
		/// </summary>
		public FilterControlModel Filter => _filterControl;

		/// <summary>
		/// Command: Ajouter a la galerie.
		/// </summary>
		public ICommand GalleryAddCommand => _galleryAddCommand;

		/// <summary>
		/// Command: Import.
		/// </summary>
		public ICommand ImportCommand => _importCommand;

		/// <summary>
		/// Command: Fusionner.
		/// </summary>
		public ICommand MergeCommand => _mergeCommand;

		/// <summary>
		/// Command: Modifier.
		/// </summary>
		public ICommand ModifyCommand => _modifyCommand;

		/// <summary>
		/// Liste des nuits.
		/// </summary>
		public List<SourceNightDataModel> Nights
		{
			get => _nights;
			set
			{
				if (_nights != value)
				{
					_nights = value;
					OnPropertyChanged("Nights");
				}
			}
		}

		/// <summary>
		/// Pagination.
		/// </summary>
		public PaginationControlModel Pagination => _pagination;

		/// <summary>
		/// Résumé de la page.
		/// </summary>
		public SourceNightSummaryDataModel Summary
		{
			get => _summary;
			set
			{
				if (_summary != value)
				{
					_summary = value;
					OnPropertyChanged("Summary");
				}
			}
		}

		/// <summary>
		/// Command : Verification d'image.
		/// </summary>
		public ICommand VerifyCommand => _verifyCommand;

		/// <summary>
		/// Command : Work export.
		/// </summary>
		public ICommand WorkExportCommand => _workExportCommand;

		/// <summary>
		/// Constructeur.
		/// </summary>
		public NightsViewModel() : this(null)
		{
		}

		/// <summary>
		/// Constructeur.
		/// </summary>
		public NightsViewModel(FilterDataModel filter)
		{
			// Starts as an empty list so Nights is never null before disposal.
			_nights = new List<SourceNightDataModel>();

			// Default filter with the constellation, magnitude, quadrant and season criteria all
			// inactive.
			if (filter == null)
			{
				_filter = new FilterDataModel();
				_filter.ActiveConstellation = false;
				_filter.ActiveMagnitude = false;
				_filter.ActiveQuadrant = false;
				_filter.ActiveSeason = false;
			}
			else
			{
				// A caller's filter is kept by reference, not copied. It is also passed on to the
				// verify and work export pages, and OnDispose disposes it.
				_filter = filter;
			}

			_filterControl = new FilterControlModel(_filter, Key.Z);
			_pagination = new PaginationControlModel();

			// _keyStates must already exist when this runs. OnInitializeKeyStates assigns a fresh
			// list, so if it ran after this constructor the Z binding for the filter would be
			// lost.
			_keyStates.Add(new KeyState(Key.Z, _filterControl.FilterCommand));
		}

		#region Méthodes

		/// <summary>
		/// Libération des ressources paire.
		/// </summary>
		protected override void OnDispose()
		{
			if (_filter != null)
			{
				_filter.Dispose();
				_filter = null;
			}

			if (_filterControl != null)
			{
				_filterControl.Dispose();
				_filterControl = null;
			}

			if (_pagination != null)
			{
				_pagination.Dispose();
				_pagination = null;
			}

			if (_nights != null)
			{
				foreach (SourceNightDataModel night in _nights)
				{
					// Every night still in the list is disposed, including ones later marked
					// NotDisposable.
					night.Dispose();
				}
				_nights.Clear();
				_nights = null;
			}
		}

		/// <summary>
		/// Création des commandes du ViewModel.
		/// </summary>
		protected override void OnInitializeCommand()
		{
			_backCommand = new RelayCommand(OnBackCommandExecute);
			_mergeCommand = new RelayCommand<SourceNightDataModel>(OnMergeCommandExecute);
			_deleteCommand = new RelayCommand<SourceNightDataModel>(OnDeleteCommandExecute);
			_importCommand = new RelayCommand(OnImportCommandExecute);
			_modifyCommand = new RelayCommand<SourceNightDataModel>(OnModifyCommandExecute);
			_workExportCommand = new RelayCommand<SourceNightDataModel>(OnWorkExportCommandExecute);
			_galleryAddCommand = new RelayCommand<SourceNightDataModel>(OnGalleryAddCommandExecute);
			_verifyCommand = new RelayCommand<SourceNightDataModel>(OnVerifyCommandExecute);
		}

		/// <summary>
		/// Création des touches attendus pour les commandes.
		/// </summary>
		protected override void OnInitializeKeyStates()
		{
			// This replaces the list rather than adding to it, which discards any binding
			// registered earlier.
			_keyStates = new List<KeyState>();

			_keyStates.Add(new KeyState(Key.Enter, BackCommand));
		}

		/// <summary>
		/// Action lors du chargement de la vue.
		/// </summary>
		protected override void OnLoadedCommandExecute(object parameter)
		{
			try
			{
				// LoadingEnd in finally keeps the loading indicator paired with LoadingStart even
				// when loading fails.
				MainViewModel.Instance.LoadingStart();

				Summary = new SourceNightSummaryDataModel(MainViewModel.Instance.Source.Commands.NightsSummary());

				InitFilter();
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
			finally
			{
				MainViewModel.Instance.LoadingEnd();
			}
		}

		/// <summary>
		/// Réponse à un signal.
		/// </summary>
		/// <param name="id">Identitifiant du signal.</param>
		/// <param name="message">Message envoyé par le signal.</param>
		protected override void OnSignal(string id, object message)
		{
			try
			{
				if (id == "PageChanged")
				{
					// The message must be a boxed long. A boxed int fails to unbox here, and the
					// resulting exception is caught and shown below.
					LoadNightPage((long)message);
				}
				else if (id == "FilterChanged" || id == "ResultDeleted")
				{
					// Both signals only recompute the count and pagination and do not reload the
					// list directly.
					InitFilter();
				}
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}

		/// <summary>
		/// Initialisation des données du filtre.
		/// </summary>
		private void InitFilter()
		{
			// The ?.ID calls pass null for any criterion the filter leaves unset.
			long count = MainViewModel.Instance.Source.Commands.NightCountFilter(_filter.TargetName, _filter.DateMin, _filter.DateMax, _filter.Site?.ID, _filter.Equipment?.ID, _filter.Catalog?.ID, _filter.TargetType?.ID);

			_pagination.SetPagination(count, MainViewModel.Instance.Settings.PageNight);
		}

		/// <summary>
		/// Chargement d'une page de nuits.
		/// </summary>
		private void LoadNightPage(long page)
		{
			try
			{
				MainViewModel.Instance.LoadingStart();

				// The current nights are disposed and the bound list emptied before the query. If
				// the query throws, the page is left showing an empty list.
				if (Nights != null)
				{
					foreach (SourceNightDataModel night in Nights)
					{
						night.Dispose();
					}
					Nights.Clear();
				}

				List<SourceNightDataModel> nights = new List<SourceNightDataModel>();
				foreach (DataNight data in MainViewModel.Instance.Source.Commands.NightListPageFilter(page, MainViewModel.Instance.Settings.PageNight, _filter.TargetName, _filter.DateMin, _filter.DateMax, _filter.Site?.ID, _filter.Equipment?.ID, _filter.Catalog?.ID, _filter.TargetType?.ID))
				{
					SourceNightDataModel night = new SourceNightDataModel(data, false);
					night.LoadSummaryTargets();

					// Loading results for every night is skipped unless the ShowResults setting is
					// on.
					if (MainViewModel.Instance.Settings.ShowResults)
					{
						night.LoadResults();
					}

					nights.Add(night);
				}

				// Reversed comparison, so the order is descending. The sort only covers the nights
				// of this page.
				nights.Sort((x, y) => { return y.CompareTo(x); });

				// A new list instance is required here: the setter compares references, so
				// refilling the old list would raise no change notification.
				Nights = nights;
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
			finally
			{
				MainViewModel.Instance.LoadingEnd();
			}
		}

		/// <summary>
		/// Action de la commande retour.
		/// </summary>
		private void OnBackCommandExecute(object parameter)
		{
			try
			{
				MainViewModel.Instance.Content = new HomeViewModel();
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}

		/// <summary>
		/// Action de la commande supprimer.
		/// </summary>
		private async void OnDeleteCommandExecute(SourceNightDataModel parameter)
		{
			try
			{
				if (parameter == null)
				{
					return;
				}

				//Demande de validation
				if (await CoreMVVM.ShowQuestionAsync("Voulez-vous vraiment supprimer cette nuit ? Cette opération est DEFINITIVE et supprimera vos fichiers importés (source et sauvegarde).", false) != MessageBoxResult.Yes)
				{
					return;
				}

				MainViewModel.Instance.LoadingStart();

				//Delete des calibrations
				string nightPath = parameter.Date.Year.ToString() + "\\" + parameter.Date.ToString("yyyy-MM-dd") + "\\" + parameter.ID.ToString();

				//Bias
				string directory = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Bias", nightPath);
				if (System.IO.Directory.Exists(directory))
				{
					System.IO.Directory.Delete(directory, true);
				}
				// The backup copy under PathSave is only touched when auto save is possible.
				// Otherwise only the PathAstro copy is removed.
				if (MainViewModel.Instance.Settings.AutoSavePossible())
				{
					directory = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathSave, "Bias", nightPath);
					if (System.IO.Directory.Exists(directory))
					{
						System.IO.Directory.Delete(directory, true);
					}
				}

				//Dark
				directory = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Dark", nightPath);
				if (System.IO.Directory.Exists(directory))
				{
					System.IO.Directory.Delete(directory, true);
				}
				if (MainViewModel.Instance.Settings.AutoSavePossible())
				{
					directory = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathSave, "Dark", nightPath);
					if (System.IO.Directory.Exists(directory))
					{
						System.IO.Directory.Delete(directory, true);
					}
				}

				//Flat
				directory = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Flat", nightPath);
				if (System.IO.Directory.Exists(directory))
				{
					System.IO.Directory.Delete(directory, true);
				}
				if (MainViewModel.Instance.Settings.AutoSavePossible())
				{
					directory = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathSave, "Flat", nightPath);
					if (System.IO.Directory.Exists(directory))
					{
						System.IO.Directory.Delete(directory, true);
					}
				}

				//Delete des targets
				List<DataTarget> listTargets = MainViewModel.Instance.Source.Commands.TargetListByNight(parameter.ID);
				foreach (DataTarget target in listTargets)
				{
					string targetDirectory = MainViewModel.Instance.Source.Commands.GetSystemDirectory(target.Name, ReferentialManager.TargetDirectories.Light);
					directory = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathAstro, targetDirectory, nightPath);
					if (System.IO.Directory.Exists(directory))
					{
						System.IO.Directory.Delete(directory, true);
					}
					if (MainViewModel.Instance.Settings.AutoSavePossible())
					{
						directory = System.IO.Path.Combine(MainViewModel.Instance.Settings.PathSave, targetDirectory, nightPath);
						if (System.IO.Directory.Exists(directory))
						{
							System.IO.Directory.Delete(directory, true);
						}
					}
				}

				// The database row goes last, after its files. Empty folders are then pruned and
				// the database saved.
				MainViewModel.Instance.Source.Commands.NightDelete(parameter.ID);
				MainViewModel.Instance.AutoEmptyDirs();
				MainViewModel.Instance.AutoSaveDb();

				// Refresh only recounts and rebuilds the summary. The visible list reloads only
				// when a PageChanged signal arrives.
				Refresh();

				MainViewModel.Instance.Notification("Gestion des nuits", "La nuit a été supprimée avec succès de votre répertoire source et de vos sauvegardes.");
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
			finally
			{
				MainViewModel.Instance.LoadingEnd();
			}
		}

		/// <summary>
		/// Action de la commande galerie de la nuit.
		/// </summary>
		private void OnGalleryAddCommandExecute(SourceNightDataModel parameter)
		{
			try
			{
				if (parameter != null)
				{
					MainViewModel.Instance.PopupOpen<GalleryAddPopupViewModel>(PopupGalleryAddClose, new object[] { parameter });
				}
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}

		/// <summary>
		/// Action de la commande import vers page d'import.
		/// </summary>
		private void OnImportCommandExecute(object parameter)
		{
			try
			{
				MainViewModel.Instance.Content = new ImportViewModel();
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}

		/// <summary>
		/// Action de la commande fusion.
		/// </summary>
		private void OnMergeCommandExecute(SourceNightDataModel parameter)
		{
			try
			{
				if (parameter == null)
				{
					return;
				}

				MainViewModel.Instance.PopupOpen<NightMergePopupViewModel>(PopupMergeClose, new object[] { parameter });
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}

		/// <summary>
		/// Action de la commande modifier.
		/// </summary>
		private void OnModifyCommandExecute(SourceNightDataModel parameter)
		{
			try
			{
				if (parameter == null)
				{
					return;
				}

				// No close callback is passed, so the page is not refreshed after this popup.
				MainViewModel.Instance.PopupOpen<QuickNightPopupViewModel>(null, new object[] { parameter });
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}

		/// <summary>
		/// Action de la commande verification d'image.
		/// </summary>
		private void OnVerifyCommandExecute(SourceNightDataModel parameter)
		{
			try
			{
				if (parameter == null)
				{
					return;
				}

				// Set before switching page because OnDispose disposes every night left in
				// _nights, and this instance is handed to the next view model.
				parameter.NotDisposable = true;
				MainViewModel.Instance.Content = new VerifyViewModel(parameter, _filter);
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}
		/// <summary>
		/// Action de la commande workexport.
		/// </summary>
		private void OnWorkExportCommandExecute(SourceNightDataModel parameter)
		{
			try
			{
				if (parameter == null)
				{
					return;
				}

				// Same reason as for verification: the night passed on must not be disposed along
				// with this page's list.
				parameter.NotDisposable = true;
				MainViewModel.Instance.Content = new WorkExportViewModel(parameter, _filter);
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}

		/// <summary>
		/// Action à la fermeture du popup.
		/// </summary>
		private void PopupGalleryAddClose(PopupViewModel popup)
		{
			try
			{
				// A popup closed without a positive result changes nothing on the page.
				if (!popup.Result)
				{
					return;
				}

				Refresh();

				MainViewModel.Instance.Notification("Galerie", "Image ajouter avec succès a votre galerie.");
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}

		/// <summary>
		/// Action à la fermeture du popup.
		/// </summary>
		private void PopupMergeClose(PopupViewModel popup)
		{
			try
			{
				if (!popup.Result)
				{
					return;
				}

				Refresh();

				MainViewModel.Instance.Notification("Fusion de nuit", "La fusion des deux nuits c'est effectué avec succès.");
			}
			catch (Exception ex)
			{
				CoreMVVM.ShowError(ex, false);
			}
		}

		/// <summary>
		/// Rafraichie les informations de la page.
		/// </summary>
		private void Refresh()
		{
			InitFilter();

			Summary = new SourceNightSummaryDataModel(MainViewModel.Instance.Source.Commands.NightsSummary());
		}

		#endregion Méthodes
	}
}
