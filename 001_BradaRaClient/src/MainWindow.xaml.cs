/*
 * Main window bound to the single main view model. The constructor registers the model and this
 * window in ContextMVVM before setting the data context. Loading starts the keyboard listener and
 * then the model's startup, and closing stops the listener and unloads ContextMVVM.
 */
using System;
using System.Windows;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client
{
    /// <summary>
    /// Fenêtre principale : affiche l'écran, les popups, les fenêtres flottantes et les notifications du modèle principal.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constructors
        public MainWindow()
        {
            InitializeComponent();

            ContextMVVM.Master = MainViewModel.Instance;
            ContextMVVM.MainWindow = this;
            DataContext = MainViewModel.Instance;
        }
        #endregion

        #region Methods
        private void OnClosed(object sender, EventArgs e)
        {
            KeyboardListener.Stop();
            ContextMVVM.Unload();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            KeyboardListener.Start();
            MainViewModel.Instance.Startup();
        }
        #endregion
    }
}
