using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups {
	/// <summary>
	/// Représente le modèle de vue de la fenètre popup d'affichage des images de l'atlas GAG.
	/// </summary>
	public sealed class MapGAGImagePopupViewModel : PopupViewModel, IImageViewer {
		
		private int _index;
		private MapTargetGAGDataModel _data;
		private List<MapTargetGAGDataModel> _list;
		
		private RelayCommand? _previousCommand;
		private RelayCommand? _nextCommand;
		private RelayCommand? _fullscreenCommand;

		/// <summary>
		/// Obtient les données de l'objet conélationné a l'index courant.
		/// </summary>
		public MapTargetGAGDataModel Data {
			get { return _data; }
			private set {
				if(_data != value) {
					_data = value;
					OnPropertyChanged(nameof(Data));
					OnPropertyChanged(nameof(Image));
				}
			}
		}

		/// <summary>
		/// Obtient la commande d'affichage en plein écran.
		/// </summary>
		public ICommand FullscreenCommand {
			get { return _fullscreenCommand!; }
		}

		/// <summary>
		/// Obtient l'image a afficher.
		/// </summary>
		public Uri Image {
			// Image is derived from Data, which is why the Data setter also raises Image.
			get { return _data.Definition.Image; }
		}

		/// <summary>
		/// Obtient s'il y a plusieurs images à afficher.
		/// </summary>
		public bool HaveCommand {
			// The navigation commands only matter with more than one image.
			get { return _list.Count > 1; }
		}

		/// <summary>
		/// Obtient la commande d'image suivante.
		/// </summary>
		public ICommand NextCommand {
			get { return _nextCommand!; }
		}

		/// <summary>
		/// Obtient la commande d'image précédente.
		/// </summary>
		public ICommand PreviousCommand {
			get { return _previousCommand!; }
		}

		public MapGAGImagePopupViewModel(MapTargetGAGDataModel data, List<MapTargetGAGDataModel> list) {
			_data = data;
			_list = list;
			// IndexOf gives -1 if data is not in the list. Next then shows index 0, and Previous
			// wraps to the last item.
			_index = _list.IndexOf(data);
		}

		/// <summary>
		/// Next and Previous are exposed for IImageViewer, so the fullscreen view can navigate too.
		/// </summary>
		public void Next() {
			OnNextCommandExecute(null);
		}

		public void Previous() {
			OnPreviousCommandExecute(null);
		}

		/// <summary>
		/// Procède à l'initialistion des commandes.
		/// </summary>
		protected override void OnInitializeCommand() {
			_previousCommand = new RelayCommand(OnPreviousCommandExecute);
			_nextCommand = new RelayCommand(OnNextCommandExecute);
			_fullscreenCommand = new RelayCommand(OnFullscreenCommandExecute);
		}

		/// <summary>
		/// Réinitialse les états des touches.
		/// </summary>
		protected override void OnInitializeKeyStates() {
			_keyStates = new List<KeyState>();

			// These keys read the command fields, so the commands must be created before this
			// runs.
			_keyStates.Add(new KeyState(Key.Left, _previousCommand));
			_keyStates.Add(new KeyState(Key.Right, _nextCommand));
			_keyStates.Add(new KeyState(Key.Escape, CancelCommand));
			_keyStates.Add(new KeyState(Key.Space, _fullscreenCommand));
		}

		private void OnFullscreenCommandExecute(object? parameter) {
			try {
				// The fullscreen view receives this instance as IImageViewer to drive navigation.
				MainViewModel.Instance.ContentFullScreen = new ImageFullScreenViewModel(this);
			}
			catch (Exception ex) {
				CoreMVVM.ShowError(ex);
			}
		}

		/// <summary>
		/// Méthode appelée lors de l'execution de la commande d'affichage de l'image suivante.
		/// </summary>
		private void OnNextCommandExecute(object? parameter) {
			try {
				_index++;
				// Wraps around: with 3 images, index 2 moves to 0.
				if (_index >= _list.Count) {
					_index = 0;
				}
				Data = _list[_index];
			}
			catch (Exception ex) {
				CoreMVVM.ShowError(ex);
			}
		}

		/// <summary>
		/// Méthode appelée lors de l'execution de la commande d'affichage de l'image précédente.
		/// </summary>
		private void OnPreviousCommandExecute(object? parameter) {
			try {
				_index--;
				// Wraps to the last image. With an empty list, indexing throws, and the error is
				// shown.
				if (_index < 0) {
					_index = _list.Count - 1;
				}
				Data = _list[_index];
			}
			catch (Exception ex) {
				CoreMVVM.ShowError(ex);
			}
		}
	}
}
