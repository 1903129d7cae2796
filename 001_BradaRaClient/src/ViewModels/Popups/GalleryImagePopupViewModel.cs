/*
 * Shows one gallery item in a popup and steps through the list it came from, wrapping at both
 * ends. The current item is tracked by a zero-based index found with IndexOf at construction. Each
 * step replaces Data, which also refreshes the bound Image. The full screen command hands this
 * instance as an IImageViewer to the main view's full screen content.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
    {
    /// <summary>
    /// Popup view model class
    /// </summary>
    public sealed class GalleryImagePopupViewModel : PopupViewModel, IImageViewer
        {

        /// <summary>
        /// Zero-based position of _data in _list. It is -1 when the item is not in the list, in
        /// which case Next shows item 0 and Previous shows item -2 modulo nothing, i.e. index -2
        /// wrapped to the last item.
        /// </summary>
        private Int32 _index;
        private GalleryItemDataModel _data;
        private List<GalleryItemDataModel> _list;
        private RelayCommand _previousCommand;
        private RelayCommand _nextCommand;
        private RelayCommand _fullscreenCommand;

        /// <summary>
        /// Data property
        /// </summary>
        public GalleryItemDataModel Data
            {
            get { return _data; }
            private set
                {
                if (_data != value)
                    {
                    _data = value;
                    OnPropertyChanged(nameof(Data));
                    // Image is read from Data, so it is raised together with Data.
                    OnPropertyChanged(nameof(Image));
                    }
                }
            }

        /// <summary>
        /// Fullscreen command property
        /// </summary>
        public ICommand FullscreenCommand
            {
            get { return _fullscreenCommand; }
            }

        /// <summary>
        /// Have command property
        /// </summary>
        public Boolean HaveCommand
            {
            // Navigation is only offered when there are at least two items to move between.
            get { return _list.Count > 1; }
            }

        /// <summary>
        /// Image property
        /// </summary>
        public System.Uri Image
            {
            get { return _data.Source; }
            }

        /// <summary>
        /// Next command property
        /// </summary>
        public ICommand NextCommand
            {
            get { return _nextCommand; }
            }

        /// <summary>
        /// Previous command property
        /// </summary>
        public ICommand PreviousCommand
            {
            get { return _previousCommand; }
            }

        /// <summary>
        /// Default public constructor
        /// </summary>
        /// <param name="data">Gallery item data model</param>
        /// <param name="list">Gallery item data model list</param>
        public GalleryImagePopupViewModel(GalleryItemDataModel data, List<GalleryItemDataModel> list)
            {
            _data = data;
            _list = list;
            // The starting position comes from IndexOf, which matches the first equal item in the
            // list.
            _index = _list.IndexOf(data);
            }

        /// <summary>
        /// Next method
        /// </summary>
        public void Next()
            {
            // Public entry points that run the same steps as the arrow-key commands, for code that
            // holds this instance as an IImageViewer.
            OnNextCommandExecute(null);
            }

        /// <summary>
        /// Previous method
        /// </summary>
        public void Previous()
            {
            OnPreviousCommandExecute(null);
            }

        /// <summary>
        /// Command initialization method
        /// </summary>
        protected override void OnInitializeCommand()
            {
            _previousCommand = new RelayCommand(OnPreviousCommandExecute);
            _nextCommand = new RelayCommand(OnNextCommandExecute);
            _fullscreenCommand = new RelayCommand(OnFullscreenCommandExecute);
            }

        /// <summary>
        /// Keys binding initialization method
        /// </summary>
        protected override void OnInitializeKeyStates()
            {
            _keyStates = new List<KeyState>();
            // Space opens full screen here, while Left and Right step through the list.
            _keyStates.Add(new KeyState(Key.Left, _previousCommand));
            _keyStates.Add(new KeyState(Key.Right, _nextCommand));
            _keyStates.Add(new KeyState(Key.Escape, CancelCommand));
            _keyStates.Add(new KeyState(Key.Space, _fullscreenCommand));
            }

        /// <summary>
        /// Fulscreen command execute event handler
        /// </summary>
        /// <param name="parameter">Event parameter</param>
        private void OnFullscreenCommandExecute(Object parameter)
            {
            try
                {
                // Passes itself so the full screen view can read the image and step the same list.
                MainViewModel.Instance.ContentFullScreen = new ImageFullScreenViewModel(this);
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        /// <summary>
        /// Next command execute event handler
        /// </summary>
        /// <param name="parameter">Event parameter</param>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Default error handler")]
        private void OnNextCommandExecute(Object parameter)
            {
            try
                {
                _index++;
                // Wraps from the last item to the first: with 3 items, index 2 becomes 3, which
                // reaches the count, so it resets to 0.
                if (_index >= _list.Count)
                    _index = 0;
                Data = _list[_index];
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        /// <summary>
        /// Previous command execute event handler
        /// </summary>
        /// <param name="parameter">Event parameter</param>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Default error handler")]
        private void OnPreviousCommandExecute(Object parameter)
            {
            try
                {
                _index--;
                // Wraps from the first item to the last: with 3 items, index 0 becomes -1, so it
                // moves to 2.
                if (_index < 0)
                    _index = _list.Count - 1;
                Data = _list[_index];
                }
            catch (Exception ex)
                {
                ex.ShowError();
                }
            }

        }

    }
