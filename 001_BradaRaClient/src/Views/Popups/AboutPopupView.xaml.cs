/*
 * Code-behind for the about popup; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class AboutPopupView : UserControl
    {
        public AboutPopupView()
        {
            InitializeComponent();
        }
    }
}
