/*
 * Code-behind for the gallery add popup; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class GalleryAddPopupView : UserControl
    {
        public GalleryAddPopupView()
        {
            InitializeComponent();
        }
    }
}
