/*
 * Polls the keyboard on a background thread about every 34 ms and, on the UI thread, fires a
 * key-down event and the bound command once per press for each key in the active list. The Keys
 * setter only stages a new list, and the polling loop swaps it in on its next tick. Pressed states
 * are carried over from the old list so that a held key does not fire again.
 */
using BradaRa.Client.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Core {
    public static class KeyboardListener {
        private static List<KeyState> _keys;
        private static List<KeyState> _keysTemp;
        private static bool _isRunning;

        public static List<KeyState> Keys {
            get => _keys;
            set {
                // Only the staged list changes here; the getter keeps returning the old list until
                // the polling loop swaps them.
                _keysTemp = value;
                if (_keysTemp != null && _keys != null) {
                    foreach (KeyState key in _keysTemp) {
                        KeyState previous = _keys.Where(p => p.Key == key.Key).FirstOrDefault();
                        if (previous != null) {
                            // Copying the pressed state means a key still held while the list
                            // changes, for example when a popup opens, counts as already pressed
                            // and will not trigger the new command.
                            key.IsPressed = previous.IsPressed;
                        }
                    }
                }
            }
        }

        public static event KeyEventHandler KeyboardDownEvent;

        static KeyboardListener() {
            _isRunning = false;
        }

        public static void Start() {
            if (_isRunning)
                return;

            _isRunning = true;

            Thread t = new Thread(StartKeyboardListener) {
                IsBackground = true
            };
            t.Start();
        }
        public static void Stop() => _isRunning = false;

        private static void StartKeyboardListener() {
            while (_isRunning) {
                Thread.Sleep(34);

                CoreMVVM.SafeUIDispatch(() => {
                    if (_keysTemp != _keys) {
                        _keys = _keysTemp;
                    }

                    if (_keys == null) {
                        return;
                    }

                    foreach (KeyState key in _keys) {
                        // Fires only on the transition from up to down; IsPressed stays true until
                        // the key reads as up, so holding a key executes its command once.
                        if (Keyboard.IsKeyDown(key.Key) && !key.IsPressed) {
                            key.IsPressed = true;
                            KeyboardDownEvent?.Invoke(null, new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromDependencyObject(System.Windows.Application.Current.Windows[0]), 0, key.Key));
                            key.Command?.Execute(key.CommandParameter);
                        }
                        if (Keyboard.IsKeyUp(key.Key)) {
                            key.IsPressed = false;
                        }
                    }
                });
            }
        }
    }

    public sealed class KeyState {
        public ICommand Command {
            get; 
        }
        public object CommandParameter {
            get; 
        }
        public bool IsPressed { 
            get; 
            set; 
        }
        public Key Key { 
            get; 
        }

        public KeyState(Key key) : this(key, null, null) { }
        public KeyState(Key key, ICommand command) : this(key, command, null) { }
        public KeyState(Key key, ICommand command, object commandParameter) {
            Key = key;
            Command = command;
            CommandParameter = commandParameter;
        }
    }
}
