using System.Windows;

namespace BradaRa.Client
{
    public partial class App : Application
    {
    }
}
