/*
 * WPF user control whose constructor loads the layout its XAML declares.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class WorkExportPopupView : UserControl
    {
        public WorkExportPopupView()
        {
            InitializeComponent();
        }
    }
}
