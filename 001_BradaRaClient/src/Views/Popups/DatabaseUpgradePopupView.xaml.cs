/*
 * Code-behind for the database upgrade popup; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class DatabaseUpgradePopupView : UserControl
    {
        public DatabaseUpgradePopupView()
        {
            InitializeComponent();
        }
    }
}
