/*
 * Code-behind for the import files edit popup; only loads its XAML.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class ImportFilesEditPopupView : UserControl
    {
        public ImportFilesEditPopupView()
        {
            InitializeComponent();
        }
    }
}
