/*
 * Static holder for the master view model and the main window, shared across the program; Unload
 * resets both to null.
 */
using System.Windows;

namespace BradaRa.Client.ViewModels.Core
{
    public static class ContextMVVM
    {
        #region Properties
        public static MasterViewModel Master { get; set; }
        public static Window MainWindow { get; set; }
        #endregion 

        #region Methods
        public static void Unload()
        {
            Master = null;
            MainWindow = null;
        }
        #endregion
    }
}
