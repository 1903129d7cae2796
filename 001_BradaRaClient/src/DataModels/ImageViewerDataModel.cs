/*
 * Steps through a list of image viewer items one at a time. The constructor picks the starting
 * item, and the Next and Previous commands move an index that wraps around both ends, publishing
 * the new item through Current. A list of exactly one item turns both commands into no-ops.
 */
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BradaRa.Client.DataModels
{
    public sealed class ImageViewerDataModel : BaseDataModel<List<IImageViewer>>
    {
        #region Membres privés

        /// <summary>
        /// Position of Current in the wrapped list. It is kept in step with Current by the
        /// constructor and both commands.
        /// </summary>
        private int _index;
        private IImageViewer _current;
        private RelayCommand _nextCommand;
        private RelayCommand _previousCommand;

        #endregion

        #region Propriétés

        public IImageViewer Current
        {
            get { return _current; }
            set
            {
                if (_current != value)
                {
                    _current = value;
                    OnPropertyChanged(nameof(Current));
                }
            }
        }

        /// <summary>
        /// Both commands test this before moving, so a single image never triggers a change event.
        /// </summary>
        public bool IsSingle
        {
            get { return _data.Count == 1; }
        }

        public ICommand NextCommand
        {
            get { return _nextCommand; }
        }

        public ICommand PreviousCommand
        {
            get { return _previousCommand; }
        }

        #endregion

        #region Constructeurs 

        /// <summary>
        /// The list must hold at least one item, since data[0] is read before anything else. If
        /// current is null or not found in the list, viewing starts at the first item; otherwise it
        /// starts at current's position.
        /// </summary>
        public ImageViewerDataModel(List<IImageViewer> data, IImageViewer current)
            : base(data)
        {
            _index = 0;
            _current = data[0];
            if (current != null) 
            {
                var currentIndex = data.IndexOf(current);
                if (currentIndex > -1) 
                {
                    _index = currentIndex;
                    _current = current;
                }
            }
        }

        /// <summary>
        /// The commands are created in this hook, not in the constructor; until it runs,
        /// NextCommand and PreviousCommand return null.
        /// </summary>
        protected override void OnInitializeCommand()
        {
            _nextCommand = new RelayCommand(OnNextCommandExecute);
            _previousCommand = new RelayCommand(OnPreviousCommandExecute);
        }

        #endregion

        #region Méthodes

        private void OnNextCommandExecute(object parameter)
        {
            try 
            {
                if (this.IsSingle)
                    return;
                // Wraps past the end: with 3 items at index 2, the index becomes 3, which is
                // greater than 2, so it resets to 0 and the first image shows.
                _index++;
                if (_index > (_data.Count - 1))
                    _index = 0;
                Current = _data[_index];
            }
            catch (Exception ex) 
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void OnPreviousCommandExecute(object parameter)
        {
            try
            {
                if (this.IsSingle)
                    return;
                // Wraps before the start: with 3 items at index 0, the index becomes -1 and is set
                // to 2, the last image.
                _index--;
                if (_index < 0)
                    _index = _data.Count - 1;
                Current = _data[_index];
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion
    }
}
