/*
 * Code-behind for the MapsGAG view; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class MapsGAGView : UserControl
    {
        public MapsGAGView()
        {
            InitializeComponent();
        }
    }
}
