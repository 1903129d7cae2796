/*
 * WPF user control; only InitializeComponent runs, loading its XAML.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class StartupPopupView : UserControl
    {
        public StartupPopupView()
        {
            InitializeComponent();
        }
    }
}
