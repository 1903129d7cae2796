/*
 * WPF user control holding no logic; its constructor loads XAML.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class SearchPopupView : UserControl
    {
        public SearchPopupView()
        {
            InitializeComponent();
        }
    }
}
