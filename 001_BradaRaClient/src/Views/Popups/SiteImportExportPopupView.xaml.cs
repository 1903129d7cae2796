/*
 * WPF user control whose constructor loads the controls declared in XAML.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views.Popups
{
    public partial class SiteImportExportPopupView : UserControl
    {
        public SiteImportExportPopupView()
        {
            InitializeComponent();
        }
    }
}
