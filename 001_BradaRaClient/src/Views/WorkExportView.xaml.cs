/*
 * WPF user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class WorkExportView : UserControl
    {
        public WorkExportView()
        {
            InitializeComponent();
        }
    }
}
