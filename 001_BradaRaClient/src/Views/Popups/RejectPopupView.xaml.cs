/*
 * WPF user control; construction only loads the XAML-declared element tree.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class RejectPopupView : UserControl
    {
        public RejectPopupView()
        {
            InitializeComponent();
        }
    }
}
