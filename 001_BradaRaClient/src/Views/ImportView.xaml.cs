/*
 * Code-behind for the import view; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class ImportView : UserControl
    {
        public ImportView()
        {
            InitializeComponent();
        }
    }
}
