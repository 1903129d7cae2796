/*
 * Gives every view model a shared base: property-change notification, a one-time dispose that can
 * be turned off, optional listening to the global SignalManager.Signal event, and static helpers
 * that run message boxes, logging and shutdown on the WPF dispatcher. The constructor uses
 * reflection to find out whether the concrete type overrides OnSignal. It subscribes only in that
 * case, and Dispose checks the same flag before unsubscribing. The constructor also calls
 * OnInitializeCommand, so derived classes create their commands there. The message helpers go
 * through SafeUIDispatch or SafeUIDispatchAsync, so background code can call them. RelayCommand<T>
 * wraps delegates as an ICommand that WPF re-queries by itself.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BradaRa.Client.ViewModels.Core
{
    public delegate void SignalSendHandler(string id, object message);

    public enum FloatingHorizontalAlignments
    {
        Left,
        Right,
    }

    public enum FloatingVerticalAlignments
    {
        Top,
        Bottom,
    }

    /// <summary>
    /// Base de tous les modèles MVVM : notification des propriétés, libération, signaux et messages à l'utilisateur.
    /// </summary>
    public abstract class CoreMVVM : INotifyPropertyChanged, IDisposable
    {
        #region Fields
        /// <summary>
        /// Set once Dispose has really run, so a second call returns at the guard and OnDispose
        /// never runs twice.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Computed once in the constructor and read again in Dispose, so the handler is removed
        /// only if it was added.
        /// </summary>
        private readonly bool _listenSignals;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Le modèle est passé à un autre écran : il n'est pas libéré avec son premier propriétaire.
        /// </summary>
        public bool NotDisposable { get; set; }
        #endregion

        #region Constructors
        protected CoreMVVM()
        {
            // The flags find the protected OnSignal. For an override, DeclaringType is the class
            // that overrides it. A type that only inherits the empty base method gets CoreMVVM
            // here, so the flag is false and no subscription happens.
            _listenSignals = GetType().GetMethod(nameof(OnSignal), BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType != typeof(CoreMVVM);
            if (_listenSignals)
            {
                // Because the event is static, it holds a reference to this instance until Dispose
                // removes the handler.
                SignalManager.Signal += OnSignal;
            }

            // This virtual call runs before the derived constructor body. For example,
            // ImportViewModel builds its commands here while its _sources is still unassigned,
            // because its constructor body only runs afterwards.
            OnInitializeCommand();
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            // With NotDisposable set, the method returns without marking _disposed, so a later
            // call made after the flag is cleared still disposes normally.
            if (_disposed || NotDisposable)
            {
                return;
            }

            // The flag is set before OnDispose, so any Dispose call made from inside OnDispose
            // stops at the guard.
            _disposed = true;
            if (_listenSignals)
            {
                SignalManager.Signal -= OnSignal;
            }

            OnDispose();
            GC.SuppressFinalize(this);
        }

        public void RaisePropertyChanged(string name) => OnPropertyChanged(name);

        /// <summary>
        /// With no argument, CallerMemberName supplies the calling property's name. Passing null
        /// explicitly makes WPF bindings treat every property as changed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        #endregion

        #region Virtual methods
        protected virtual void OnDispose()
        {
        }

        protected virtual void OnInitializeCommand()
        {
        }

        protected virtual void OnSignal(string id, object message)
        {
        }
        #endregion

        #region Static methods
        /// <summary>
        /// A null args array becomes an empty one, which selects the parameterless constructor.
        /// </summary>
        public static object CreateViewModelInstance(Type type, params object[] args) => Activator.CreateInstance(type, args ?? []);

        /// <summary>
        /// Laisse le dispatcher traiter les messages en attente (affichage du chargement).
        /// </summary>
        public static void DoEvents()
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            // Does nothing when called off the UI thread or when there is no application
            // dispatcher.
            if (dispatcher != null && dispatcher.CheckAccess())
            {
                // The synchronous Invoke at Background priority returns only after pending work of
                // higher priority, such as rendering, has been processed.
                dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            }
        }

        /// <summary>
        /// Ecrit l'erreur dans le journal du jour (Logs sous le répertoire de l'application).
        /// </summary>
        public static void Log(Exception ex, bool showMessagebox = false)
        {
            // Failures while writing the log are swallowed, so logging never throws into its
            // caller and the message box below is still shown.
            try
            {
                string directory = Path.Combine(MasterViewModel.RootPath, "Logs");
                Directory.CreateDirectory(directory);
                // One file per local day. An error at 14:05:09 appends "14:05:09 " followed by
                // ex.ToString(), which includes the stack trace, to that day's yyyy-MM-dd.log
                // file.
                File.AppendAllText(Path.Combine(directory, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    DateTime.Now.ToString("HH:mm:ss") + " " + ex + Environment.NewLine);
            }
            catch
            {
            }

            if (showMessagebox)
            {
                ShowMessage(ex.Message, MessageBoxImage.Error);
            }
        }

        public static void Quit() => SafeUIDispatch(() => Application.Current.Shutdown());

        public static void SafeUIDispatch(Action action)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            // Runs the action inline on the UI thread, or when no dispatcher exists (for example
            // without an application). Otherwise the caller blocks until the UI thread has run it.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Same choice as SafeUIDispatch, but from another thread it awaits the dispatcher instead
        /// of blocking.
        /// </summary>
        public static async Task SafeUIDispatchAsync(Action action)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                await dispatcher.InvokeAsync(action);
            }
        }

        public static void ShowError(Exception ex, bool log = true)
        {
            if (log)
            {
                Log(ex);
            }

            ShowMessage(ex.Message, MessageBoxImage.Error);
        }

        public static void ShowError(string message) => ShowMessage(message, MessageBoxImage.Error);

        public static Task ShowErrorAsync(Exception ex, bool log = true) => SafeUIDispatchAsync(() => ShowError(ex, log));

        public static Task ShowErrorAsync(string message) => SafeUIDispatchAsync(() => ShowError(message));

        public static void ShowInformation(string message) => ShowMessage(message, MessageBoxImage.Information);

        public static Task ShowInformationAsync(string message) => SafeUIDispatchAsync(() => ShowInformation(message));

        /// <summary>
        /// Same as ShowQuestionAsync, except that the cancel button flag has to be given.
        /// </summary>
        public static Task<MessageBoxResult> ShowQuestion(string message, bool cancelButton) => ShowQuestionAsync(message, cancelButton);

        public static async Task<MessageBoxResult> ShowQuestionAsync(string message, bool cancelButton = false)
        {
            // Filled in by the closure on the UI thread. It stays None only if the dialog never
            // ran.
            MessageBoxResult result = MessageBoxResult.None;
            await SafeUIDispatchAsync(() => {
                result = MessageBox.Show(message, "BradaRa", cancelButton ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo, MessageBoxImage.Question);
            });
            return result;
        }

        public static void ShowWarning(string message) => ShowMessage(message, MessageBoxImage.Warning);

        private static void ShowMessage(string message, MessageBoxImage image) => SafeUIDispatch(() => MessageBox.Show(message, "BradaRa", MessageBoxButton.OK, image));
        #endregion
    }

    public static class CoreMVVMExtensions
    {
        public static void Log(this Exception ex, bool showMessagebox = false) => CoreMVVM.Log(ex, showMessagebox);

        public static void ShowError(this Exception ex) => CoreMVVM.ShowError(ex);
    }

    public class RelayCommand<T> : ICommand
    {
        /// <summary>
        /// Bound to CommandManager.RequerySuggested, so WPF asks CanExecute again on its own
        /// triggers and no code raises this event by hand.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public Func<T, bool> CanExecuteFunction { get; set; }

        public Action<T> ExecuteAction { get; set; }

        public RelayCommand()
        {
        }

        public RelayCommand(Action<T> executeAction) => ExecuteAction = executeAction;

        public RelayCommand(Action<T> executeAction, Func<T, bool> canExecute)
        {
            ExecuteAction = executeAction;
            CanExecuteFunction = canExecute;
        }

        /// <summary>
        /// A parameter that is not a T, including null, is passed as default(T). Without
        /// CanExecuteFunction the command can always execute.
        /// </summary>
        public bool CanExecute(object parameter) => CanExecuteFunction == null || CanExecuteFunction(parameter is T value ? value : default);

        /// <summary>
        /// Does nothing when no ExecuteAction is set. Parameters that are not a T become
        /// default(T), as in CanExecute.
        /// </summary>
        public void Execute(object parameter) => ExecuteAction?.Invoke(parameter is T value ? value : default);
    }
}
