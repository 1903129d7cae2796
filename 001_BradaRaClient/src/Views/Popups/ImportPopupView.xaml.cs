/*
 * WPF user control; its constructor only loads its XAML-declared layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class ImportPopupView : UserControl
    {
        public ImportPopupView()
        {
            InitializeComponent();
        }
    }
}
