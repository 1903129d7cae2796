/*
 * Code-behind for the file manager edit popup; only loads its XAML.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class FileManagerEditPopupView : UserControl
    {
        public FileManagerEditPopupView()
        {
            InitializeComponent();
        }
    }
}
