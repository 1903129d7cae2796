using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class SiteManagmentView : UserControl
    {
        public SiteManagmentView()
        {
            InitializeComponent();
        }
    }
}
