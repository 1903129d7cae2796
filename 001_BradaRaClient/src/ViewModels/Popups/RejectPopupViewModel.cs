using BradaRa.Client.ViewModels.Core;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups {
	/// <summary>
	/// Représente le modèle de vue de la fenètre popup d'afficage de la liste des éléments rejetté.
	/// </summary>
	public sealed class RejectPopupViewModel : PopupViewModel {
		
		private List<string> _items;

		/// <summary>
		/// Obtient la liste des éléments rejetté
		/// </summary>
		public List<string> Items {
			get { return _items; }
		}

		public RejectPopupViewModel(List<string> list) {
			// The list is kept by reference, not copied.
			_items = list;
		}

		/// <summary>
		/// Réinitialse les états des touches.
		/// </summary>
		protected override void OnInitializeKeyStates() {
			_keyStates = new List<KeyState>();

			// The popup has only Escape, since it just displays the list.
			_keyStates.Add(new KeyState(Key.Escape, CancelCommand));
		}
	}
}
