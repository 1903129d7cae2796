/*
 * Holds the application's single main view model and builds it on first use. The constructor loads
 * the settings and version data from the Datas folder under RootPath, and creates the licence
 * manager and the two external tool commands. Other view models reach the source and referential
 * engines, settings, licence and parameters through the static Instance. The full-screen content
 * hands its keyboard shortcuts to KeyboardListener while it is shown. There are also helpers that
 * remove empty data folders, back up the source database, print an image and start external tools.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BradaRa.Client.DataModels;
using BradaRa.Client.Models;
using BradaRa.Client.Models.DataStructures;
using BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.Models.SourceManager;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.ViewModels
{
    /// <summary>
    /// Modèle principal de l'application : données, paramètres, navigation et démarrage.
    /// </summary>
    public sealed partial class MainViewModel : MasterViewModel
    {
        #region Fields
        /// <summary>
        /// Backing field of the singleton. The constructor is private, so code outside this class
        /// gets the object only through Instance.
        /// </summary>
        private static MainViewModel _instance;

        /// <summary>
        /// Full-screen view model shown over the main content. Its setter disposes the one it
        /// replaces.
        /// </summary>
        private BaseViewModel _contentFullScreen;
        private ParametersDataModel _params;
        private ReferentialEngine _referential;
        /// <summary>
        /// Stays null until the startup sequence opens the engine, so Source and Referential return
        /// null before that.
        /// </summary>
        private SourceEngine _source;

        private readonly AppSettingsDataModel _settings;
        private readonly AppVersionsDataModel _versions;
        private readonly LicenceManagerDataModel _licenceManager;

        private readonly RelayCommand _pixinsightOpenCommand;
        private readonly RelayCommand _sirilOpenCommand;
        #endregion

        #region Properties
        /// <summary>
        /// Created on first read and reused afterwards. If the constructor throws, the field stays
        /// null and the next read tries again.
        /// </summary>
        public static MainViewModel Instance => _instance ??= new MainViewModel();

        public BaseViewModel ContentFullScreen
        {
            get { return _contentFullScreen; }
            set
            {
                // Assigning the same instance again does nothing, so that instance is not
                // disposed.
                if (_contentFullScreen != value)
                {
                    // The outgoing view model is disposed before the swap, so a caller must not
                    // show it again after replacing it.
                    _contentFullScreen?.Dispose();
                    _contentFullScreen = value;

                    // A non-null view takes over the keyboard with its own KeyStates. Clearing the
                    // view to null restores the shortcuts through RefreshKeyStates.
                    if (_contentFullScreen != null)
                        KeyboardListener.Keys = _contentFullScreen.KeyStates;
                    else
                        RefreshKeyStates();

                    OnPropertyChanged(nameof(ContentFullScreen));
                }
            }
        }

        public LicenceManagerDataModel LicenceManager => _licenceManager;

        public ParametersDataModel Params
        {
            get { return _params; }
            set
            {
                // Unlike ContentFullScreen, this setter raises the change notification even when
                // the value is unchanged.
                _params = value;
                OnPropertyChanged(nameof(Params));
            }
        }

        public ICommand PixinsightOpenCommand => _pixinsightOpenCommand;

        public ReferentialEngine Referential => _referential;

        public AppSettingsDataModel Settings => _settings;

        public ICommand SirilOpenCommand => _sirilOpenCommand;

        public SourceEngine Source => _source;

        public AppVersionsDataModel Versions => _versions;
        #endregion

        #region Constructors
        private MainViewModel()
        {
            // Starts with an empty parameter set, which callers can later replace through Params.
            _params = new ParametersDataModel([]);
            // Both data files are read from the Datas folder next to the application. A load error
            // propagates to whichever code first reads Instance.
            _settings = new AppSettingsDataModel(AppSettings.Load(Path.Combine(RootPath, "Datas", "AppSettings.dat")));
            _versions = new AppVersionsDataModel(AppVersions.Load(Path.Combine(RootPath, "Datas", "Versions.dat")));
            _licenceManager = new LicenceManagerDataModel();

            // The lambdas read the executable path when the command runs, so a path changed in the
            // settings takes effect without rebuilding the command.
            _sirilOpenCommand = new RelayCommand(p => StartTool(_settings.WorkSirilExe));
            _pixinsightOpenCommand = new RelayCommand(p => StartTool(_settings.WorkPixinsightExe));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Supprime les répertoires vides de la source (et de la sauvegarde).
        /// </summary>
        public void AutoEmptyDirs()
        {
            SyncEngine engine = new SyncEngine();
            // Visits six fixed subfolders of the source folder. The same six folders under the
            // save path are visited only when AutoSavePossible returns true.
            foreach (string directory in new[] { "Bias", "Dark", "Flat", "Global", "Light", "Result" })
            {
                engine.DeleteEmptyDir(Path.Combine(_settings.PathAstro, directory), false);
                if (_settings.AutoSavePossible())
                    engine.DeleteEmptyDir(Path.Combine(_settings.PathSave, directory), false);
            }
        }

        /// <summary>
        /// Copie la base de la source dans le répertoire de sauvegarde.
        /// </summary>
        public void AutoSaveDb()
        {
            // Overwrites any Datas.db already in the save folder. Does nothing when autosave is
            // not possible, and errors from the copy reach the caller.
            if (_settings.AutoSavePossible())
                File.Copy(Path.Combine(_settings.PathAstro, "Datas.db"), Path.Combine(_settings.PathSave, "Datas.db"), true);
        }

        /// <summary>
        /// Demande à l'utilisateur s'il continue sans connexion internet.
        /// </summary>
        public async Task<bool> NoInternetMessage()
        {
            // Returns true only for a Yes answer; any other result counts as a refusal.
            return await CoreMVVM.ShowQuestionAsync("Le serveur n'a pas pu être joint.\r\nVoulez-vous continuer sans connexion internet ?") == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Shortcut that forwards to the general overload with null and an empty argument array,
        /// and returns that overload's Guid?.
        /// </summary>
        public Guid? PopupOpen<T>() where T : PopupViewModel => PopupOpen<T>(null, []);

        /// <summary>
        /// Imprime une image sur une page.
        /// </summary>
        public void Print(Uri image, string title)
        {
            PrintDialog dialog = new PrintDialog();
            // A cancelled or closed dialog returns false or null, and nothing is printed.
            if (dialog.ShowDialog() != true)
                return;

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole image into memory during EndInit, so the bitmap is complete
            // before it is measured and printed.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = image;
            bitmap.EndInit();

            // The Image is never placed in a window, so it must be measured and arranged to the
            // printable area by hand. Otherwise it would print with no size. Stretch.Uniform keeps
            // the aspect ratio, so the image fills either the page width or the page height.
            Size size = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            Image visual = new Image { Source = bitmap, Stretch = Stretch.Uniform };
            visual.Measure(size);
            visual.Arrange(new Rect(size));

            dialog.PrintVisual(visual, title);
        }

        private static void StartTool(string exe)
        {
            try
            {
                // UseShellExecute lets the shell open the path, and the tool starts in WorkPath.
                // The returned Process handle is released at once while the tool keeps running.
                // Errors are shown to the user and not rethrown.
                Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true, WorkingDirectory = Instance._settings.WorkPath })?.Dispose();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }
        #endregion
    }
}
