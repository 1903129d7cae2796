/*
 * Full-screen companion to the FITS checker popup that keeps no state of its own. It maps keys
 * onto the parent popup's commands: Space for the action, Left and Right for previous and next,
 * and Escape for closing.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels {
    public sealed class FitsCheckerFullScreenViewModel : BaseViewModel {
        private FitsCheckerPopupViewModel _parent;

        public FitsCheckerPopupViewModel Parent {
            get { return _parent; }
        }

        public FitsCheckerFullScreenViewModel(FitsCheckerPopupViewModel parent) {
            _parent = parent;
            OnInitializeKeyStates();
        }

        protected override void OnCloseCommandExecute(Object parameter) {
            // Closing only clears the main view model's full-screen content, which leaves the
            // parent popup open.
            MainViewModel.Instance.ContentFullScreen = null;
        }

        protected override void OnInitializeKeyStates() {
            // If this runs before a parent is assigned, there are no commands to bind, so the key
            // list is left untouched. The constructor calls it again after assignment.
            if (_parent == null) {
                return;
            }

            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(Key.Space, _parent.ActionCommand));
            _keyStates.Add(new KeyState(Key.Left, _parent.PreviousCommand));
            _keyStates.Add(new KeyState(Key.Right, _parent.NextCommand));
            _keyStates.Add(new KeyState(Key.Escape, CloseCommand));
        }
    }
}
