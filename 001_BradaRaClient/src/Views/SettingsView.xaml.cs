/*
 * WPF user control whose constructor just loads its XAML content.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
