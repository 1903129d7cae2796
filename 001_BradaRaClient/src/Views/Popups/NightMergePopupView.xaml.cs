/*
 * WPF user control whose constructor only builds content declared in XAML.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class NightMergePopupView : UserControl
    {
        public NightMergePopupView()
        {
            InitializeComponent();
        }
    }
}
