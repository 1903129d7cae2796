/*
 * Code-behind for the custom import popup; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class ImportCustomPopupView : UserControl
    {
        public ImportCustomPopupView()
        {
            InitializeComponent();
        }
    }
}
