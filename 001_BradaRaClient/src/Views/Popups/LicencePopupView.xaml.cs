/*
 * WPF user control without logic; InitializeComponent loads its XAML markup.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class LicencePopupView : UserControl
    {
        public LicencePopupView()
        {
            InitializeComponent();
        }
    }
}
