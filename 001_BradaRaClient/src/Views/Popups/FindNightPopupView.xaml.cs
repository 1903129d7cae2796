/*
 * Code-behind for the find night popup; only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class FindNightPopupView : UserControl
    {
        public FindNightPopupView()
        {
            InitializeComponent();
        }
    }
}
