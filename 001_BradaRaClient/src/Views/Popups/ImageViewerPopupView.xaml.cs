/*
 * Code-behind for the image viewer popup; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class ImageViewerPopupView : UserControl
    {
        public ImageViewerPopupView()
        {
            InitializeComponent();
        }
    }
}
