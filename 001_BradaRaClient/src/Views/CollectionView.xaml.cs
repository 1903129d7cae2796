/*
 * Code-behind for the collection view; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class CollectionView : UserControl
    {
        public CollectionView()
        {
            InitializeComponent();
        }
    }
}
