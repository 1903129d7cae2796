namespace BradaRa.Client.ViewModels.Popups
{
    #region Class

    /// <summary>
    /// Classe representant la vue StartupPopup.
    /// </summary>
    public sealed class StartupPopupViewModel : Core.PopupViewModel
    {
        #region Constants

        /// <summary>
        /// This is the number of wizard pages. _index ranges from 0 to PAGE - 1, and _visibility
        /// holds one flag per page, with exactly one true.
        /// </summary>
        public const int PAGE = 5;

        #endregion

        #region Fields

        private int _index;
        private bool _showFinish;
        private bool _showPrevious;
        private bool _showNext;
        private bool _downloadC;
        private bool _downloadIC;
        private bool _downloadNGC;
        private bool _downloadSH2;
        /// <summary>
        /// The array is changed in place during navigation. The setter's reference check would not
        /// fire then, so the navigation methods raise Visibility themselves.
        /// </summary>
        private bool[] _visibility;
        private double? _latitude;
        private double? _longitude;
        private string _pathSource;
        private string _pathSave;
        private string _pathWork;
        private Core.RelayCommand _sourceCommand;
        private Core.RelayCommand _locationCommand;
        private Core.RelayCommand _previousCommand;
        private Core.RelayCommand _nextCommand;
        private Core.RelayCommand _saveCommand;
        private Core.RelayCommand _workPathCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Permet de definir la visibilité de l'item.
        /// </summary>
        public bool DownloadC
        {
            get => _downloadC;
            set
            {
                if (_downloadC != value)
                {
                    _downloadC = value;
                    OnPropertyChanged(nameof(DownloadC));
                }
            }
        }

        /// <summary>
        /// Permet de definir la visibilité de l'item.
        /// </summary>
        public bool DownloadIC
        {
            get => _downloadIC;
            set
            {
                if (_downloadIC != value)
                {
                    _downloadIC = value;
                    OnPropertyChanged(nameof(DownloadIC));
                }
            }
        }

        /// <summary>
        /// Permet de definir la visibilité de l'item.
        /// </summary>
        public bool DownloadNGC
        {
            get => _downloadNGC;
            set
            {
                if (_downloadNGC != value)
                {
                    _downloadNGC = value;
                    OnPropertyChanged(nameof(DownloadNGC));
                }
            }
        }

        /// <summary>
        /// Permet de definir la visibilité de l'item.
        /// </summary>
        public bool DownloadSH2
        {
            get => _downloadSH2;
            set
            {
                if (_downloadSH2 != value)
                {
                    _downloadSH2 = value;
                    OnPropertyChanged(nameof(DownloadSH2));
                }
            }
        }

        /// <summary>
        /// Indique si la position GPS optionnelle est définie.
        /// </summary>
        public bool HasPosition => _latitude.HasValue && _longitude.HasValue;

        /// <summary>
        /// Permet de definir la latitude.
        /// </summary>
        public double? Latitude
        {
            get => _latitude;
            set
            {
                if (_latitude != value)
                {
                    _latitude = value;
                    OnPropertyChanged(nameof(Latitude));
                    OnPropertyChanged(nameof(HasPosition));
                }
            }
        }

        /// <summary>
        /// Permet de definir la commande d'ouverture de dialogue des coordonnées GPS optionnelles.
        /// </summary>
        public System.Windows.Input.ICommand LocationCommand
        {
            get => _locationCommand;
        }

        /// <summary>
        /// Permet de definir la longitude.
        /// </summary>
        public double? Longitude
        {
            get => _longitude;
            set
            {
                if (_longitude != value)
                {
                    _longitude = value;
                    OnPropertyChanged(nameof(Longitude));
                    OnPropertyChanged(nameof(HasPosition));
                }
            }
        }

        /// <summary>
        /// Permet de definir la commande Next.
        /// </summary>
        public System.Windows.Input.ICommand NextCommand
        {
            get => _nextCommand;
        }

        /// <summary>
        /// Permet de definir le repertoire de sauvegarde.
        /// </summary>
        public string PathSave
        {
            get => _pathSave;
            set
            {
                if (_pathSave != value)
                {
                    _pathSave = value;
                    OnPropertyChanged(nameof(PathSave));
                }
            }
        }

        /// <summary>
        /// Permet de definir le repertoire de travail.
        /// </summary>
        public string PathWork
        {
            get => _pathWork;
            set
            {
                if (_pathWork != value)
                {
                    _pathWork = value;
                    OnPropertyChanged(nameof(PathWork));
                }
            }
        }

        /// <summary>
        /// Permet de definir le repertoire source.
        /// </summary>
        public string PathSource
        {
            get => _pathSource;
            set
            {
                if (_pathSource != value)
                {
                    _pathSource = value;
                    OnPropertyChanged(nameof(PathSource));
                }
            }
        }

        /// <summary>
        /// Permet de definir la commande Previous.
        /// </summary>
        public System.Windows.Input.ICommand PreviousCommand
        {
            get => _previousCommand;
        }

        /// <summary>
        /// Permet de definir la commande Save.
        /// </summary>
        public System.Windows.Input.ICommand SaveCommand
        {
            get => _saveCommand;
        }

        /// <summary>
        /// Permet de definir le bouton de validation Finish.
        /// </summary>
        public bool ShowFinish
        {
            get => _showFinish;
            set
            {
                if (_showFinish != value)
                {
                    _showFinish = value;
                    OnPropertyChanged(nameof(ShowFinish));
                }
            }
        }

        /// <summary>
        /// Permet de definir le bouton de validation Next.
        /// </summary>
        public bool ShowNext
        {
            get => _showNext;
            set
            {
                if (_showNext != value)
                {
                    _showNext = value;
                    OnPropertyChanged(nameof(ShowNext));
                }
            }
        }

        /// <summary>
        /// Permet de definir le bouton de validation Previous.
        /// </summary>
        public bool ShowPrevious
        {
            get => _showPrevious;
            set
            {
                if (_showPrevious != value)
                {
                    _showPrevious = value;
                    OnPropertyChanged(nameof(ShowPrevious));
                }
            }
        }

        /// <summary>
        /// Permet de definir la commande de definotion du répertoire de travail.
        /// </summary>
        public System.Windows.Input.ICommand WorkPathCommand
        {
            get => _workPathCommand;
        }

        /// <summary>
        /// Permet de definir la commande de definition du répertoire Sources.
        /// </summary>
        public System.Windows.Input.ICommand SourceCommand
        {
            get => _sourceCommand;
        }

        /// <summary>
        /// Permet de definir la visibilité de l'item.
        /// </summary>
        public bool[] Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    OnPropertyChanged(nameof(Visibility));
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructeur.
        /// </summary>
        public StartupPopupViewModel()
        {
            // The wizard opens on page 0 with every button hidden. Next appears only once a source
            // path is chosen.
            _index = 0;

            _latitude = null;
            _longitude = null;
            _pathWork = null;
            _pathSave = null;
            _pathSource = null;

            _showFinish = false;
            _showPrevious = false;
            _showNext = false;

            _downloadC = false;
            _downloadIC = false;
            _downloadNGC = false;
            _downloadSH2 = false;

            // Only page 0 is visible at start.
            _visibility = new bool[PAGE];
            _visibility[0] = true;

            for (int _i = 1; _i < PAGE; _i++)
            {
                _visibility[_i] = false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Demande d'execution de la commande Cancel.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        protected override void OnCancelCommandExecute(object parameter)
        {
            // Quitter l'aplication
            Core.CoreMVVM.Quit();
        }

        /// <summary>
        /// Permet d'initialiser les commandes.
        /// </summary>
        protected override void OnInitializeCommand()
        {
            _locationCommand = new Core.RelayCommand(OnLocationCommandExecute);
            _sourceCommand = new Core.RelayCommand(OnSourceCommandExecute);
            _saveCommand = new Core.RelayCommand(OnSaveCommandExecute);
            _workPathCommand = new Core.RelayCommand(OnWorkPathCommandExecute);
            _nextCommand = new Core.RelayCommand(OnNextCommandExecute);
            _previousCommand = new Core.RelayCommand(OnPreviousCommandExecute);
        }

        /// <summary>
        /// Permet d'initialiser les raccourcis clavier.
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            // Left and Right go through the same guards as the buttons. Enter does nothing unless
            // the last page is reached with a source path.
            _keyStates = new System.Collections.Generic.List<Core.KeyState>
            {
                new Core.KeyState(System.Windows.Input.Key.Escape, CancelCommand),
                new Core.KeyState(System.Windows.Input.Key.Left, PreviousCommand),
                new Core.KeyState(System.Windows.Input.Key.Right, NextCommand),
                new Core.KeyState(System.Windows.Input.Key.Enter, ValidateCommand)
            };
        }

        /// <summary>
        /// Demande d'execution de la commande Validate.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        protected override void OnValidateCommandExecute(object parameter)
        {
            try
            {
                // Vérifie les données d'entrée
                if (_index != PAGE - 1 || string.IsNullOrWhiteSpace(_pathSource))
                {
                    return;
                }

                // Definition du repertoire racine
                MainViewModel.Instance.Settings.PathAstro = _pathSource;

                // Definition du repertoire de sauvegarde
                MainViewModel.Instance.Settings.PathSave = _pathSave;

                // Definition du repertoire de travail
                MainViewModel.Instance.Settings.WorkPath = _pathWork;

                // Mise a jour des coordonnées du lieu
                MainViewModel.Instance.Settings.PositionLatitude = _latitude;

                // Both coordinates may be null when no position was given. They are stored as they
                // are.
                MainViewModel.Instance.Settings.PositionLongitude = _longitude;

                // Activation de la meteo en page d'accueil
                MainViewModel.Instance.Settings.WeatherOnHome = true;

                // Activation de la meteo en page de nuit
                MainViewModel.Instance.Settings.WeatherNightOnHome = true;

                // Activation de la sauvegarde automatique
                MainViewModel.Instance.Settings.AutoSave = !string.IsNullOrWhiteSpace(_pathSave);

                // Activation du catalogue Caldwell
                MainViewModel.Instance.Settings.MediaCaldwell = _downloadC;

                // Activation du catalogue Index Catalogue
                MainViewModel.Instance.Settings.MediaIC = _downloadIC;

                // Activation du catalogue NGC
                MainViewModel.Instance.Settings.MediaNGC = _downloadNGC;

                // Activation du catalogue Sharpless
                MainViewModel.Instance.Settings.MediaSH2 = _downloadSH2;

                // Initialise que siril est actif
                if (MainViewModel.Instance.Settings.WorkSirilExe != null)
                {
                    MainViewModel.Instance.Settings.WorkStart = true;
                }

                // This reads back the flags just written above, so those assignments must come
                // first. Any chosen catalogue opens the update popup; with none, startup
                // initialisation runs directly.
                if (MainViewModel.Instance.Settings.MediaCaldwell || MainViewModel.Instance.Settings.MediaIC || MainViewModel.Instance.Settings.MediaNGC || MainViewModel.Instance.Settings.MediaSH2)
                {
                    // Affiche la popup de mise a jour des medias
                    MainViewModel.Instance.PopupOpen<UpdatePopupViewModel>(null);
                }
                else
                {
                    // Pas de médias
                    MainViewModel.Instance.StartupInitialize();
                }

                // Enregistre les paramètres
                Close(true);
            }
            catch (System.Exception ex)
            {
                Core.CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet d'initialiser la commande de définition des coordonnées géographiques.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        private void OnLocationCommandExecute(object parameter)
        {
            try
            {
                // This wizard is passed as the argument, so the localisation popup can return its
                // coordinates to Latitude and Longitude here instead of writing the settings.
                MainViewModel.Instance.PopupOpen<SettingsLocalisationPopupViewModel>(null, this);
            }
            catch (System.Exception ex)
            {
                Core.CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet d'initialiser la commands Next.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        private void OnNextCommandExecute(object parameter)
        {
            try
            {
                // Next stops on the last page: index > PAGE - 2 means the index is already 4. It
                // is also blocked while the source path is blank, so no later page can be reached
                // without a source.
                if (_index > PAGE - 2 || string.IsNullOrWhiteSpace(_pathSource))
                {
                    return;
                }

                _index++;

                // Only the current page stays visible.
                for (int _i = 0; _i < PAGE; _i++)
                {
                    _visibility[_i] = (_i == _index);
                }

                OnPropertyChanged(nameof(Visibility));

                // Previous is hidden on the first page, Next on the last. Finish appears only on
                // the last page, and only with a source path.
                ShowPrevious = (_index <= 0) ? false : true;
                ShowNext = (_index >= PAGE - 1) ? false : true;
                ShowFinish = (_index == PAGE - 1 && !string.IsNullOrWhiteSpace(_pathSource));

                if (_index == 0)
                {
                    ShowNext = (string.IsNullOrWhiteSpace(_pathSource)) ? false : true;
                }
            }
            catch (System.Exception ex)
            {
                Core.CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet d'initialiser la commands Previous.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        private void OnPreviousCommandExecute(object parameter)
        {
            try
            {
                // Previous is ignored on the first page, so _index never goes below 0.
                if (_index < 1)
                {
                    return;
                }

                _index--;

                for (int _i = 0; _i < PAGE; _i++)
                {
                    _visibility[_i] = (_i == _index);
                }

                OnPropertyChanged(nameof(Visibility));

                ShowPrevious = (_index <= 0) ? false : true;
                ShowNext = (_index >= PAGE - 1) ? false : true;
                ShowFinish = (_index == PAGE - 1 && !string.IsNullOrWhiteSpace(_pathSource));

                if (_index == 0)
                {
                    // Back on the first page, Next depends only on whether a source path is set.
                    ShowNext = (string.IsNullOrWhiteSpace(_pathSource)) ? false : true;
                }
            }
            catch (System.Exception ex)
            {
                Core.CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet d'initialiser la commande de selection du répertoire de sauvegarde.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        private void OnSaveCommandExecute(object parameter)
        {
            try
            {
                Microsoft.Win32.OpenFolderDialog _dlg = new Microsoft.Win32.OpenFolderDialog()
                {
                    FolderName = this._pathSave,
                    Title = "Définir le répertoire de sauvegarde..."
                };

                // The save folder goes through the same CheckSourcePath test as the source folder.
                // A cancelled or rejected choice keeps the previous value.
                if (_dlg.ShowDialog() == true && Client.DataModels.AppSettingsDataModel.CheckSourcePath(_dlg.FolderName, true))
                {
                    PathSave = _dlg.FolderName;
                }
            }
            catch (System.Exception ex)
            {
                Core.CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet d'initialiser la commande de selection du répertoire de travail.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        private void OnWorkPathCommandExecute(object parameter)
        {
            try
            {
                Microsoft.Win32.OpenFolderDialog _dlg = new Microsoft.Win32.OpenFolderDialog()
                {
                    FolderName = this._pathWork,
                    Title = "Définir le répertoire de travail..."
                };

                // The work folder is accepted without the CheckSourcePath test.
                if (_dlg.ShowDialog() == true)
                {
                    PathWork = _dlg.FolderName;
                }
            }
            catch (System.Exception ex)
            {
                Core.CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet d'initialiser la commande de selection du répertoire source.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        private void OnSourceCommandExecute(object parameter)
        {
            try
            {
                Microsoft.Win32.OpenFolderDialog _dlg = new Microsoft.Win32.OpenFolderDialog()
                {
                    FolderName = this._pathSource,
                    Title = "Définir le répertoire source.."
                };

                if (_dlg.ShowDialog() == true && Client.DataModels.AppSettingsDataModel.CheckSourcePath(_dlg.FolderName, true))
                {
                    PathSource = _dlg.FolderName;
                }

                // This is recomputed even when the dialog is cancelled or the folder rejected, so
                // Next reflects whether any source path is set.
                ShowNext = (string.IsNullOrWhiteSpace(_pathSource)) ? false : true;

            }
            catch (System.Exception ex)
            {
                Core.CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion
    }

    #endregion
}
