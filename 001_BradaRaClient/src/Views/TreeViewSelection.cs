using System.Windows;
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    /// <summary>
    /// Renvoie l'élément sélectionné d'un TreeView (propriété en lecture seule) vers le modèle : SelectedItem="{Binding X}".
    /// </summary>
    public static class TreeViewSelection
    {
        #region Fields
        // Valeur par défaut distincte de null : la première valeur liée (même null) abonne l'arbre.
        private static readonly object NotBound = new object();

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(TreeViewSelection),
            new FrameworkPropertyMetadata(NotBound, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));
        #endregion

        #region Methods
        public static object GetSelectedItem(DependencyObject element) => element.GetValue(SelectedItemProperty);

        public static void SetSelectedItem(DependencyObject element, object value) => element.SetValue(SelectedItemProperty, value);

        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TreeView tree)
            {
                tree.SelectedItemChanged -= OnTreeSelectedItemChanged;
                tree.SelectedItemChanged += OnTreeSelectedItemChanged;
            }
        }

        private static void OnTreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Un arbre vidé (nouvelle liste) laisse au modèle sa sélection
            if (e.NewValue != null)
                ((TreeView)sender).SetCurrentValue(SelectedItemProperty, e.NewValue);
        }
        #endregion
    }
}
