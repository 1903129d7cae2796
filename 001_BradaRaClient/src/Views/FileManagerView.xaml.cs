/*
 * Code-behind for the file manager view; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class FileManagerView : UserControl
    {
        public FileManagerView()
        {
            InitializeComponent();
        }
    }
}
