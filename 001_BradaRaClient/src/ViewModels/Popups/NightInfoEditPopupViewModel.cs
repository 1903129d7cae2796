using BradaRa.Client.DataModels;
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups {
	/// <summary>
	/// Représente le modèle de vue de la fenètre popup d'édition des informations de la nuit.
	/// </summary>
	public sealed class NightInfoEditPopupViewModel : PopupViewModel {

		#region Fields

		private NightInfoDataModel _infos;
		private NightShotDataModel _night;
		private RelayCommand? _addSiteCommand;
		#endregion

		#region Properties

		/// <summary>
		/// Obtient la commande d'ajout d'un site d'observation.
		/// </summary>
		public ICommand AddSiteCommand {
			get { return _addSiteCommand!; }
		}

		/// <summary>
		/// Obtient les informations de la nuit.
		/// </summary>
		public NightInfoDataModel? Datas {
			get { return _infos; }
		}

		#endregion

		#region Constructors

		public NightInfoEditPopupViewModel(NightShotDataModel data) {
			_night = data;
			if (data.Datas == null) {
				// With no stored info, a new record is started for the night's date.
				_infos = new NightInfoDataModel(new NightInfo() { Date = data.Date });
			}
			else {
				// A clone is edited, so cancelling leaves the original untouched. Only validation
				// writes it back.
				_infos = new NightInfoDataModel(data.Datas.GetData().Clone());
			}
			// This is removed in OnDispose to release the shared Sites collection.
			MainViewModel.Instance.Source.Settings.Sites.CollectionChanged += OnSitesCollectionChanged;
		}

		#endregion

		/// <summary>
		/// Effectue une libération des resources utilisées par le modèle.
		/// </summary>
		protected override void OnDispose() {
			MainViewModel.Instance.Source.Settings.Sites.CollectionChanged -= OnSitesCollectionChanged;
		}

		/// <summary>
		/// Procède à l'initialistion des commandes.
		/// </summary>
		protected override void OnInitializeCommand() {
			_addSiteCommand = new RelayCommand(OnAddSiteCommandExecute);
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
		protected override void OnValidateCommandExecute(object parameter) {
			try {
				var infos = _infos.GetData();
				// The data is persisted first, and the in-memory models are updated only if saving
				// does not throw.
				MainViewModel.Instance.Source.CreateOrSaveNightInfo(infos);
				if (_night.Datas == null) {
					// On first creation, one model is registered and shared by every target's
					// night with the same date, so they all show the same description and site.
					_night.Datas = new NightInfoDataModel(infos);
					MainViewModel.Instance.Source.NightInfos.Add(_night.Datas);

					foreach (var t in MainViewModel.Instance.Source.Targets) {
						foreach (var n in t.Nights) {
							if (n.Date == _night.Date) {
								n.Datas = _night.Datas;
								// HaveDescription and HaveSite depend on Datas, so they are raised
								// explicitly.
								n.RaisePropertyChanged(nameof(n.HaveDescription));
								n.RaisePropertyChanged(nameof(n.HaveSite));
							}
						}
					}
				}
				else {
					// Updating in place keeps every night sharing this model in step.
					_night.Datas.Update(infos);
				}
				this.Close(true);
			}
			catch (Exception e) {
				CoreMVVM.ShowError(e);
			}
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
		/// Méthode appelée lors du changement de la collection des observatoires.
		/// </summary>
		private void OnSitesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
			try {
				if (e.NewItems != null && e.NewItems.Count > 0) {
					// A newly added site becomes the night's site; only the first new item is
					// used.
					Datas!.Site = (e.NewItems[0] as ObservationSiteDataModel);
				}
			}
			catch (Exception ex) {
				CoreMVVM.ShowError(ex);
			}
		}
	}
}
