/*
 * Shows an image viewer full screen, binding Left and Right to the viewer's previous and next
 * commands and Escape to a back command that clears the main view model's full-screen content. The
 * back command must exist before the key states are built, because the Escape binding captures it.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
    public sealed class ImageFullScreenViewModel : BaseViewModel
    {
        // Fields

        private ImageViewerDataModel _viewver;

        private RelayCommand _backCommand;

        // Properties

        public ICommand BackCommand => _backCommand;

        public ImageViewerDataModel Viewer => _viewver;

        // Constructor

        public ImageFullScreenViewModel(ImageViewerDataModel viewer)
        {
            _viewver = viewer;

            // These appends need the list from OnInitializeKeyStates to exist already, and a null
            // viewer would throw here.
            _keyStates.Add(new KeyState(Key.Left, _viewver.PreviousCommand));
            _keyStates.Add(new KeyState(Key.Right, _viewver.NextCommand));
        }

        // Initialize Methodes

        protected override void OnInitializeCommand()
        {
            _backCommand = new RelayCommand(OnBackCommandExecute);
        }

        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(Key.Escape, _backCommand));
        }

        // Methodes - Buttons Events

        private void OnBackCommandExecute(object parameter)
        {
            try
            {
                // Going back works by clearing the full-screen content, and any exception is
                // reported instead of being rethrown.
                MainViewModel.Instance.ContentFullScreen = null;
            }
            catch (Exception e)
            {
                CoreMVVM.ShowError(e, false);
            }
        }
    }
}
