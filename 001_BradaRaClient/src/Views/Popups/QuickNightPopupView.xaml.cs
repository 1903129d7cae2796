/*
 * WPF user control; InitializeComponent, its only call, builds the XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class QuickNightPopupView : UserControl
    {
        public QuickNightPopupView()
        {
            InitializeComponent();
        }
    }
}
