/*
 * Code-behind for the gallery view; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class GalleryView : UserControl
    {
        public GalleryView()
        {
            InitializeComponent();
        }
    }
}
