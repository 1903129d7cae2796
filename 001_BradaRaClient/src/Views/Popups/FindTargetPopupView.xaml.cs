/*
 * Code-behind for the find target popup; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class FindTargetPopupView : UserControl
    {
        public FindTargetPopupView()
        {
            InitializeComponent();
        }
    }
}
