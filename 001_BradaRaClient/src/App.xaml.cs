/*
 * Starts the application by wrapping the command-line arguments into the shared main view model's
 * parameters, then creates and shows the main window, which binds to that same model.
 */
using System.Windows;
using BradaRa.Client.ViewModels;

namespace BradaRa.Client
{
    public partial class App : Application
    {
        #region Overrides
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Paramètres de la ligne de commande (-nointernet)
            MainViewModel.Instance.Params = new ParametersDataModel(e.Args);

            MainWindow = new MainWindow();
            MainWindow.Show();
        }
        #endregion
    }
}
