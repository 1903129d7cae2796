/*
 * Tracks a current page within a page count and drives the paging buttons through four commands
 * and the IsPrevious and IsNext flags. Every page change ends in Refresh, which clamps the page,
 * updates the flags and sends a "PageChanged" signal with the page number, but only when it
 * differs from the last page sent. SetPagination recomputes the page count from the result total
 * and returns to page 1.
 */
using BradaRa.Client.ViewModels.Core;
using System;

namespace BradaRa.Client.ViewModels.ControlModels
{
    public sealed class PaginationControlModel : BaseControlModel
    {
        #region Fields

        private long _page;
        private long _maxPage;
        /// <summary>
        /// Last page number sent with PageChanged. A value of 0 means nothing has been sent, so the
        /// next Refresh always sends.
        /// </summary>
        private long _lastSend;

        private bool _isNext;
        private bool _isPrevious;

        private RelayCommand _nextCommand;
        private RelayCommand _nextAllCommand;
        private RelayCommand _previousCommand;
        private RelayCommand _previousAllCommand;

        #endregion

        #region Properties

        public bool IsNext
        {
            get { return _isNext; }
            set
            {
                if (_isNext != value)
                {
                    _isNext = value;
                    OnPropertyChanged("IsNext");
                }
            }
        }

        public bool IsPrevious
        {
            get { return _isPrevious; }
            set
            {
                if (_isPrevious != value)
                {
                    _isPrevious = value;
                    OnPropertyChanged("IsPrevious");
                }
            }
        }

        /// <summary>
        /// Hides the pager when the results fit on one page or there are none. Only SetPagination
        /// raises a change notification for this property.
        /// </summary>
        public bool IsToShow
        {
            get
            {
                return _maxPage > 1;
            }
        }

        public long MaxPage
        {
            get { return _maxPage; }
            private set
            {
                if (_maxPage != value)
                {
                    _maxPage = value;
                    OnPropertyChanged("MaxPage");
                }
            }
        }

        public RelayCommand NextAllCommand
        {
            get { return _nextAllCommand; }
        }

        public RelayCommand NextCommand
        {
            get { return _nextCommand; }
        }

        public long Page
        {
            get { return _page; }
            // Assigning the page already held does nothing. Any other value is clamped to
            // 1..MaxPage, and Refresh then sends PageChanged if the clamped page differs from the
            // last one sent.
            set
            {
                if (_page != value)
                {
                    _page = value;

                    if (_page < 1)
                    {
                        _page = 1;
                    }
                    else if (_page > _maxPage)
                    {
                        _page = _maxPage;
                    }

                    OnPropertyChanged("Page");
                    Refresh();
                }
            }
        }

        public RelayCommand PreviousAllCommand
        {
            get { return _previousAllCommand; }
        }

        public RelayCommand PreviousCommand
        {
            get { return _previousCommand; }
        }

        #endregion

        #region Constructors

        public PaginationControlModel()
        {
            _page = 1;
            _maxPage = 1;
            _lastSend = 0;
        }

        #endregion

        #region Methods.Public

        /// <summary>
        /// size is the number of items per page: 45 results with size 20 give MaxPage 3, and 0
        /// results give 0. Because _lastSend is reset to 0, the Refresh below always sends
        /// PageChanged with page 1.
        /// </summary>
        public void SetPagination(long total, long size)
        {
            try
            {
                MaxPage = (long)Math.Ceiling((double)total / size);

                _page = 1;
                _lastSend = 0;

                OnPropertyChanged("IsToShow");

                Refresh();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion

        #region Methods.Protected

        protected override void OnInitializeCommand()
        {
            _nextAllCommand = new RelayCommand((parameter) => OnNextAllCommandExecute(parameter));
            _nextCommand = new RelayCommand((parameter) => OnNextCommandExecute(parameter));
            _previousAllCommand = new RelayCommand((parameter) => OnPreviousAllCommandExecute(parameter));
            _previousCommand = new RelayCommand((parameter) => OnPreviousCommandExecute(parameter));
        }

        #endregion

        #region Methods.Private

        private void OnNextAllCommandExecute(object parameter)
        {
            try
            {
                // The commands change _page directly and rely on Refresh to clamp it. For example,
                // Next on the last of 3 pages makes it 4, Refresh brings it back to 3, and no
                // signal is sent because 3 was already sent.
                _page = _maxPage;
                Refresh();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void OnNextCommandExecute(object parameter)
        {
            try
            {
                _page++;
                Refresh();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void OnPreviousAllCommandExecute(object parameter)
        {
            try
            {
                _page = 1;
                Refresh();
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
                // Previous on page 1 drops to 0, and Refresh restores 1 without sending a signal.
                _page--;
                Refresh();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        private void Refresh()
        {
            if (_page < 1)
            {
                _page = 1;
            }
            else if (_maxPage != 0 && _page > _maxPage)
            {
                _page = _maxPage;
            }

            // With MaxPage 3, page 1 enables only Next, page 2 enables both, and page 3 enables
            // only Previous.
            IsPrevious = _page > 1;
            IsNext = _page < _maxPage;
            OnPropertyChanged("Page");

            if (_page != _lastSend)
            {
                _lastSend = _page;
                SignalManager.SendSignal("PageChanged", _lastSend);
            }
        }

        #endregion
    }
}
