/*
 * Code-behind for the floating preview view; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class FitPreviewFloatingView : UserControl
    {
        public FitPreviewFloatingView()
        {
            InitializeComponent();
        }
    }
}
