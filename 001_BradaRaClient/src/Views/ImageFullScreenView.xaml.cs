/*
 * Code-behind for the full-screen image view; only loads its XAML.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class ImageFullScreenView : UserControl
    {
        public ImageFullScreenView()
        {
            InitializeComponent();
        }
    }
}
