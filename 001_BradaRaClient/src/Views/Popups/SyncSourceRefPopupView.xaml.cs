/*
 * WPF user control with an empty code side apart from InitializeComponent.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class SyncSourceRefPopupView : UserControl
    {
        public SyncSourceRefPopupView()
        {
            InitializeComponent();
        }
    }
}
