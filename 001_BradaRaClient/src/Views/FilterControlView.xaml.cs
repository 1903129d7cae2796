/*
 * Code-behind for the filter control; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class FilterControlView : UserControl
    {
        public FilterControlView()
        {
            InitializeComponent();
        }
    }
}
