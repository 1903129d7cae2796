/*
 * Code-behind for the nights view; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class NightsView : UserControl
    {
        public NightsView()
        {
            InitializeComponent();
        }
    }
}
