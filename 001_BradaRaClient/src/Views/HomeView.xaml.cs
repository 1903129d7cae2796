/*
 * Code-behind for the home view; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
