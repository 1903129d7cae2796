/*
 * Lets XAML tie a view's Loaded and Unloaded events to two ICommand attached properties, so a view
 * model can react to them without code-behind. Setting a property subscribes one static handler to
 * the element's matching event. When the event fires, the handler reads the command currently
 * attached and executes it with a null parameter. Elements that are not FrameworkElement accept
 * the value but never run the command.
 */
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.Views
{
    /// <summary>
    /// Relie le chargement et le déchargement d'une vue aux commandes LoadedCommand / UnloadedCommand de son modèle.
    /// </summary>
    public static class ViewCommands
    {
        #region Fields
        /// <summary>
        /// Default null means no subscription until a command is set; OnLoadedChanged runs on each
        /// later change of value.
        /// </summary>
        public static readonly DependencyProperty LoadedProperty = DependencyProperty.RegisterAttached("Loaded", typeof(ICommand), typeof(ViewCommands), new PropertyMetadata(null, OnLoadedChanged));
        public static readonly DependencyProperty UnloadedProperty = DependencyProperty.RegisterAttached("Unloaded", typeof(ICommand), typeof(ViewCommands), new PropertyMetadata(null, OnUnloadedChanged));
        #endregion

        #region Methods
        public static ICommand GetLoaded(DependencyObject element)
        {
            return (ICommand)element.GetValue(LoadedProperty);
        }

        public static void SetLoaded(DependencyObject element, ICommand value)
        {
            element.SetValue(LoadedProperty, value);
        }

        public static ICommand GetUnloaded(DependencyObject element)
        {
            return (ICommand)element.GetValue(UnloadedProperty);
        }

        public static void SetUnloaded(DependencyObject element, ICommand value)
        {
            element.SetValue(UnloadedProperty, value);
        }

        private static void OnLoadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // Removing before adding keeps one subscription when the command is replaced, so a
                // new command never runs twice per Loaded.
                element.Loaded -= OnElementLoaded;
                // Setting the property back to null leaves the handler detached, so Loaded no
                // longer executes anything.
                if (e.NewValue != null)
                {
                    element.Loaded += OnElementLoaded;
                }
            }
        }

        private static void OnUnloadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                element.Unloaded -= OnElementUnloaded;
                if (e.NewValue != null)
                {
                    element.Unloaded += OnElementUnloaded;
                }
            }
        }

        private static void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            // The command is read when the event fires, not when it was set, so the latest value
            // is the one executed; CanExecute is not checked.
            GetLoaded((DependencyObject)sender)?.Execute(null);
        }

        private static void OnElementUnloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded can fire more than once over a view's life, for example when it leaves and
            // re-enters the visual tree, and each time runs the command.
            GetUnloaded((DependencyObject)sender)?.Execute(null);
        }
        #endregion
    }
}
