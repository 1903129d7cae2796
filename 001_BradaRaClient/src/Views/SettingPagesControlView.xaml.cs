/*
 * WPF user control; code adds nothing beyond loading the XAML-declared layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class SettingPagesControlView : UserControl
    {
        public SettingPagesControlView()
        {
            InitializeComponent();
        }
    }
}
