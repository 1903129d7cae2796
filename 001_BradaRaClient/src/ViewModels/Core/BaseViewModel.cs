/*
 * Base for page-level view models. It wires the Closed, Closing, Loaded and Unloaded commands to
 * empty virtual hooks and keeps a nesting counter behind the IsLoading flag. Calls to LoadingStart
 * and LoadingEnd pair up: the flag is set on the first start and cleared once the count falls
 * below one, so overlapping operations keep it set. The constructor calls OnInitializeKeyStates
 * last, so a subclass override runs before that subclass's own constructor body.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Core
{
    public abstract class BaseViewModel : CoreMVVM
    {
        #region Fields
        /// <summary>
        /// Number of LoadingStart calls not yet matched by a LoadingEnd call.
        /// </summary>
        private int _loadings;
        private bool _isLoading;
        private readonly RelayCommand _closedCommand;
        private readonly RelayCommand<CancelEventArgs> _closingCommand;
        private readonly RelayCommand _loadedCommand;
        private readonly RelayCommand _unloadedCommand;

        /// <summary>
        /// Stays null unless an OnInitializeKeyStates override assigns it; KeyStates returns it as
        /// is.
        /// </summary>
        protected List<KeyState> _keyStates;
        #endregion

        #region Properties
        public ICommand ClosedCommand
        {
            get { return _closedCommand; }
        }

        public ICommand ClosingCommand
        {
            get { return _closingCommand; }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged();
                }
            }
        }

        public List<KeyState> KeyStates
        {
            get { return _keyStates; }
        }

        public ICommand LoadedCommand
        {
            get { return _loadedCommand; }
        }

        public ICommand UnloadedCommand
        {
            get { return _unloadedCommand; }
        }
        #endregion

        #region Constructors
        public BaseViewModel()
            : base()
        {
            _isLoading = false;
            _closedCommand = new RelayCommand(OnClosedCommandExecute);
            // The Closing command is typed to CancelEventArgs, so an override can read or set the
            // Cancel property of the argument it receives.
            _closingCommand = new RelayCommand<CancelEventArgs>(OnClosingCommandExecute);
            _loadedCommand = new RelayCommand(OnLoadedCommandExecute);
            _unloadedCommand = new RelayCommand(OnUnloadedCommandExecute);

            OnInitializeKeyStates();
        }
        #endregion

        #region Methods
        public void LoadingEnd()
        {
            // Example: two starts and then one end leave the count at 1, so IsLoading stays true;
            // the second end drops the count to 0 and clears the flag.
            _loadings--;
            if (_loadings < 1)
            {
                SafeUIDispatch(() => {  IsLoading = false; });
            }
            // DoEvents runs after every end call, whether or not the flag changed.
            DoEvents();
        }

        public void LoadingStart()
        {
            // The check runs before the increment, so only the step up from zero sets the flag.
            if (_loadings < 1)
            {
                SafeUIDispatch(() => { IsLoading = true; });
            }
            _loadings++;
            DoEvents();
        }

        public virtual void OnNavigationEnter()
        {
        }

        public virtual void OnNavigationLeave()
        {
        }
        #endregion

        #region Virtual methods
        protected virtual void OnClosedCommandExecute(object parameter)
        {

        }

        protected virtual void OnClosingCommandExecute(CancelEventArgs parameter)
        {

        }

        protected virtual void OnInitializeKeyStates()
        {

        }

        protected virtual void OnLoadedCommandExecute(object parameter)
        {

        }

        protected virtual void OnUnloadedCommandExecute(object parameter)
        {

        }
        #endregion
    }
}
