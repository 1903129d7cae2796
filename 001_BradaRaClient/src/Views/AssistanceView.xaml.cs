/*
 * Code-behind for the assistance view; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class AssistanceView : UserControl
    {
        public AssistanceView()
        {
            InitializeComponent();
        }
    }
}
