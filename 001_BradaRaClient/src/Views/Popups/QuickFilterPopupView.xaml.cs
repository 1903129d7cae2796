/*
 * WPF user control doing nothing in code beyond loading its XAML.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class QuickFilterPopupView : UserControl
    {
        public QuickFilterPopupView()
        {
            InitializeComponent();
        }
    }
}
