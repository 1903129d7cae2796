/*
 * WPF user control; the constructor's sole step, InitializeComponent, loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class SettingsLocalisationPopupView : UserControl
    {
        public SettingsLocalisationPopupView()
        {
            InitializeComponent();
        }
    }
}
