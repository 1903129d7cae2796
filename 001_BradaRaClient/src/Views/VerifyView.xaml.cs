/*
 * WPF user control; InitializeComponent alone builds its XAML-declared content.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class VerifyView : UserControl
    {
        public VerifyView()
        {
            InitializeComponent();
        }
    }
}
