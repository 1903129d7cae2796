/*
 * Code-behind for the pagination control; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class PaginationControlView : UserControl
    {
        public PaginationControlView()
        {
            InitializeComponent();
        }
    }
}
