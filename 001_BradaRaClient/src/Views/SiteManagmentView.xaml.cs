using BradaRa.Client.ViewModels;
using Microsoft.Maps.MapControl.WPF;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradaRa.Client.Views
{
    public partial class SiteManagmentView : UserControl
    {
        public SiteManagmentView()
        {
            InitializeComponent();
        }

        // Double-clic sur la carte : position du site en cours de saisie (un événement de la carte n'a pas de commande).
        private void Map_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Map map = (Map)sender;
            Location location = map.ViewportPointToLocation(e.GetPosition(map));
            ((SiteManagmentViewModel)DataContext).SetLocation(location.Latitude, location.Longitude);
        }
    }
}
