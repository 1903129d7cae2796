/*
 * WPF user control; constructing it loads the XAML-declared layout only.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class SynchroView : UserControl
    {
        public SynchroView()
        {
            InitializeComponent();
        }
    }
}
