/*
 * Code-behind for the global equipment import popup; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class ImportGlobalEquipementPopupView : UserControl
    {
        public ImportGlobalEquipementPopupView()
        {
            InitializeComponent();
        }
    }
}
