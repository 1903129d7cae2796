/*
 * Code-behind for the change log popup; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class ChangeLogPopupView : UserControl
    {
        public ChangeLogPopupView()
        {
            InitializeComponent();
        }
    }
}
