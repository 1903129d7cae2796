/*
 * WPF user control; its constructor merely loads the XAML markup.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class UpdatePopupView : UserControl
    {
        public UpdatePopupView()
        {
            InitializeComponent();
        }
    }
}
