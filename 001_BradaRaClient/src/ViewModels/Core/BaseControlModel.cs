/*
 * Gives a control model two commands, LoadedCommand and UnloadedCommand. Each is a RelayCommand
 * created once in the constructor and never replaced. Each forwards to a virtual hook that is
 * empty here, so running either command does nothing until a subclass overrides the hook.
 */
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Core
{
    public abstract class BaseControlModel : CoreMVVM
    {
        #region Fields
        private readonly RelayCommand _loadedCommand;
        private readonly RelayCommand _unloadedCommand;
        #endregion

        #region Properties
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
        public BaseControlModel()
            : base()
        {
            _loadedCommand = new RelayCommand(OnLoadedCommandExecute);
            _unloadedCommand = new RelayCommand(OnUnloadedCommandExecute);
        }
        #endregion

        #region Virtual methods
        protected virtual void OnLoadedCommandExecute(object parameter)
        {
        }

        protected virtual void OnUnloadedCommandExecute(object parameter)
        {
        }
        #endregion
    }
}
