/*
 * Code-behind for the file copy popup; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class FileCopyPopupView : UserControl
    {
        public FileCopyPopupView()
        {
            InitializeComponent();
        }
    }
}
