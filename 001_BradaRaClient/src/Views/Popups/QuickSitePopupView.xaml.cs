/*
 * WPF user control whose code just instantiates elements its XAML declares.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class QuickSitePopupView : UserControl
    {
        public QuickSitePopupView()
        {
            InitializeComponent();
        }
    }
}
