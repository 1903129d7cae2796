/*
 * WPF user control; its constructor just loads the XAML-defined visual tree.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class QuickEquipmentPopupView : UserControl
    {
        public QuickEquipmentPopupView()
        {
            InitializeComponent();
        }
    }
}
