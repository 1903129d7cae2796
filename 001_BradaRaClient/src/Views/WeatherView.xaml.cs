/*
 * WPF user control with no code logic beyond calling InitializeComponent.
 */
using System.Windows.Controls;

namespace BradaRa.Client.Views
{
    public partial class WeatherView : UserControl
    {
        public WeatherView()
        {
            InitializeComponent();
        }
    }
}
