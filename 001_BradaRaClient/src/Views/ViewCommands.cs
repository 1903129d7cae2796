using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.Views
{
    /// <summary>
    /// Relie le chargement et le déchargement d'une vue aux commandes LoadedCommand / UnloadedCommand de son modèle.
    /// La commande de déchargement est celle du modèle chargé (la vue qui s'en va peut déjà voir le modèle suivant).
    /// </summary>
    public static class ViewCommands
    {
        #region Fields
        public static readonly DependencyProperty LoadedProperty = DependencyProperty.RegisterAttached("Loaded", typeof(ICommand), typeof(ViewCommands),
            new PropertyMetadata(null, OnCommandChanged));

        public static readonly DependencyProperty UnloadedProperty = DependencyProperty.RegisterAttached("Unloaded", typeof(ICommand), typeof(ViewCommands),
            new PropertyMetadata(null, OnCommandChanged));

        private static readonly DependencyProperty LoadedUnloadedProperty = DependencyProperty.RegisterAttached("LoadedUnloaded", typeof(ICommand), typeof(ViewCommands));
        #endregion

        #region Methods
        public static ICommand GetLoaded(DependencyObject element) => (ICommand)element.GetValue(LoadedProperty);

        public static void SetLoaded(DependencyObject element, ICommand value) => element.SetValue(LoadedProperty, value);

        public static ICommand GetUnloaded(DependencyObject element) => (ICommand)element.GetValue(UnloadedProperty);

        public static void SetUnloaded(DependencyObject element, ICommand value) => element.SetValue(UnloadedProperty, value);

        private static void OnCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not FrameworkElement element)
                return;

            element.Loaded -= OnElementLoaded;
            element.Loaded += OnElementLoaded;
            element.Unloaded -= OnElementUnloaded;
            element.Unloaded += OnElementUnloaded;
        }

        private static void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            DependencyObject element = (DependencyObject)sender;
            element.SetValue(LoadedUnloadedProperty, GetUnloaded(element));
            GetLoaded(element)?.Execute(null);
        }

        private static void OnElementUnloaded(object sender, RoutedEventArgs e)
        {
            DependencyObject element = (DependencyObject)sender;
            ICommand command = (ICommand)element.GetValue(LoadedUnloadedProperty);
            element.ClearValue(LoadedUnloadedProperty);
            command?.Execute(null);
        }
        #endregion
    }
}
