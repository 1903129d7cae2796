using System;
using System.IO;
using System.Threading;
using System.Diagnostics;

using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.Updater;
using System.Threading.Tasks;
using BradaRa.Common;
using BradaRa.Common.RESTEngine;

namespace BradaRa.Client.ViewModels.Popups
{
    /// <summary>
    /// Startup popup that fetches the update definition, then checks in order the auto updater, the
    /// application, the catalogue database and the media packs. Every path ends by closing and
    /// moving to licence entry, by launching the updater, or by quitting.
    /// </summary>
    public sealed class UpdatePopupViewModel : PopupViewModel
    {
        private double _progress;
        private double _fileMax;
        private double _fileCurrent;
        private string _message;
        private UpdaterDefinitionDTO _definition;

        public double FileCurrent
        {
            get
            {
                return _fileCurrent;
            }
            set
            {
                if(_fileCurrent != value)
                {
                    _fileCurrent = value;
                    OnPropertyChanged("FileCurrent");
                }
            }
        }

        public double FileMax
        {
            get
            {
                return _fileMax;
            }
            set
            {
                if(_fileMax != value)
                {
                    _fileMax = value;
                    OnPropertyChanged("FileMax");
                }
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if(_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if(_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public UpdatePopupViewModel()
        {
            _message = "Initialisation";
            _progress = 0;
            _fileCurrent = 0;
            _fileMax = 0;

            //Abonnement aux évènements du gestionnaire de REST
            SystemBLL.Service.ProgressChanged += RESTHelperProgressChanged;
        }

        /// <summary>
        /// Destructeur
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            //Désabonnement aux évènements du gestionnaire de REST
            SystemBLL.Service.ProgressChanged -= RESTHelperProgressChanged;
        }

        /// <summary>
        /// Commandes sur le chargement de la fenêtre
        /// </summary>
        /// <param name="parameter">Paramètres de la commande</param>
        protected override async void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                //Si internet interdit
                if(MainViewModel.Instance.Params.NoInternet)
                {
                    //Passage à la suite
                    await NextStep(false);
                    return;
                }

                // Downloads run on a background thread so the window stays responsive.
                // IsBackground lets the process exit without waiting for it.
                Thread thread = new Thread(new ThreadStart(StartUpdate))
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Normal
                };
                thread.Start();

            }
            catch (Exception ex)
            {
                await CoreMVVM.ShowErrorAsync(ex, false);
                CoreMVVM.Quit();
            }
        }

        /// <summary>
        /// Vérification de l'application
        /// </summary>
        /// <returns>Indication de réussite</returns>
        private async Task<bool> CheckApplication()
        {
            //Nettoyages des informations de progression
            ClearProgress();

            //Si mise à jour nécéssaire
            if(SystemBLL.CompareVersion(_definition.App.Version, MasterViewModel.Version))
            {
                //Si présence de l'auto updater
                string updaterPath = Path.Combine(MasterViewModel.RootPath, "Updater", "BradaRa.AutoUpdater.exe");
                // If the auto updater is present, it is launched and the application quits, and
                // returning false stops ExecuteUpdate. If it is absent, the user is only informed
                // and the remaining checks continue on the current version.
                if(File.Exists(updaterPath))
                {
                    await CoreMVVM.ShowInformationAsync($"Mise à jour nécéssaire.\r\n\r\n" +
                                                        $"Actuel : {MasterViewModel.Version}\r\n" +
                                                        $"Nouvelle : {_definition.App.Version}\r\n\r\n" +
                                                        $"L'applicaiton va se fermer pour se mettre à jour.");
                    Process.Start(updaterPath);
                    CoreMVVM.Quit();
                    return false;
                }
                else
                {
                    await CoreMVVM.ShowInformationAsync($"Une mise à jour est disponible.\r\n\r\n" +
                                                        $"Actuel : {MasterViewModel.Version}\r\n" +
                                                        $"Nouvelle : {_definition.App.Version}\r\n\r\n" +
                                                        $"Veuillez contacter l'administrateur pour plus d'information.");
                }
            }
            return true;
        }

        /// <summary>
        /// Vérification de la mise à jour database
        /// </summary>
        /// <returns>Indication de réussite</returns>
        private async Task<bool> CheckDatabase()
        {
            //Nettoyage des informations de progression
            ClearProgress();

            UpdateMessage("Vérification de la base de donnée des catalogues.");

            //Vérification de la présence du répertoire Datas
            string datasDir = Path.Combine(MasterViewModel.RootPath, "Datas");
            // Datas must exist before the database file can be downloaded into it.
            if (!Directory.Exists(datasDir))
                Directory.CreateDirectory(datasDir);

            //Si mise à jour nécéssaire
            string databasePath = Path.Combine(MasterViewModel.RootPath, "Datas", "Database.db");
            // The database is downloaded when the file is missing or when the stored version is
            // lower than the published one. When the file is missing, the stored version is not
            // parsed. Otherwise both versions are parsed as integers outside the try, so a
            // non-numeric value throws into StartUpdate's catch, which quits.
            if (!File.Exists(databasePath) || int.Parse(MainViewModel.Instance.Versions.Database) < int.Parse(_definition.Database.Version))
            {
                UpdateMessage("Téléchargement de la base de donnée des catalogues.");

                //Téléchargement de la base de donnée dans le bon répertoire
                try
                {
                    RESTResult result = await SystemBLL.DownloadDatabase(_definition.Database.Url, databasePath);
                    if (result.IsError)
                    {
                        await CoreMVVM.ShowErrorAsync(result.Exception, false);
                        // The return value comes from NextStep. If it returns true, the remaining
                        // checks continue without the new database. The version is left unrecorded
                        // in either case.
                        return await NextStep(true);
                    }
                }
                catch (Exception ex)
                {
                    //Début de traitement avec ou pas de connexion internet
                    CoreMVVM.Log(ex, true);
                    return await NextStep(true);
                }
            }

            //Enregistrement de la nouvelle version
            MainViewModel.Instance.Versions.Database = _definition.Database.Version;
            return true;
        }

        /// <summary>
        /// Vérification de la mise à jour des médias Caldwell
        /// </summary>
        /// <returns>Indication de réussite</returns>
        private async Task<bool> CheckMediaCaldwell()
        {
            //Nettoyage des informations de progression
            ClearProgress();

            UpdateMessage("Vérification des médias Caldwell.");

            //Chemin du répertoire du media Caldwell
            string mediaDir = Path.Combine(MasterViewModel.RootPath, "Datas", Constants.MEDIAS_DIR_CALDWELL);

            //Si il est activé
            if (MainViewModel.Instance.Settings.MediaCaldwell)
            {
                //Si mise à jour nécéssaire
                if (MainViewModel.Instance.Versions.MediaCaldwell != _definition.MediaCaldwell.Version || !Directory.Exists(mediaDir))
                {
                    if (Directory.Exists(mediaDir))
                        Directory.Delete(mediaDir, true);

                    UpdateMessage("Téléchargement des médias Caldwell.");

                    //Téléchargement du média
                    try
                    {
                        RESTResult result = await SystemBLL.DownloadAndExtractImages(_definition.MediaCaldwell.Url,
                                                                                     Path.Combine(MasterViewModel.RootPath, "Datas"));
                        if (result.IsError)
                        {
                            CoreMVVM.Log(result.Exception, true);
                            // A failed media download always returns false, which stops
                            // ExecuteUpdate. The folder is already deleted and the version stays
                            // unrecorded, so the next start downloads it again.
                            await NextStep(true);
                            return false;
                        }

                        //Enregistrement de la nouvelle version
                        MainViewModel.Instance.Versions.MediaCaldwell = _definition.MediaCaldwell.Version;
                    }
                    catch (Exception ex)
                    {
                        //Début de traitement avec ou pas de connexion internet
                        CoreMVVM.Log(ex, true);
                        await NextStep(true);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Vérification de la mise à jour des médias
        /// </summary>
        /// <returns>Indication de réussite</returns>
        private async Task<bool> CheckMediaGeneral()
        {
            //Nettoyage des informations de progression
            ClearProgress();

            UpdateMessage("Vérification des médias généraux.");

            //Problème sur les répertoires
            bool ok = true;
            // The general media counts as missing if any one of its folders is absent.
            foreach (string dir in Constants.MEDIAS_DIRS_GENERAL)
            {
                if (!Directory.Exists(Path.Combine(MasterViewModel.RootPath, "Datas", dir)))
                {
                    ok = false;
                    break;
                }
            }

            //Si mise à jour nécéssaire
            if (MainViewModel.Instance.Versions.MediaGeneral != _definition.MediaGeneral.Version || !ok)
            {
                //Nettoyages
                foreach (string dir in Constants.MEDIAS_DIRS_GENERAL)
                {
                    string path = Path.Combine(MasterViewModel.RootPath, "Datas", dir);
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                }

                UpdateMessage("Téléchargement des médias généraux.");
                //Téléchargement du média
                try
                {
                    RESTResult result = await SystemBLL.DownloadAndExtractImages(_definition.MediaGeneral.Url,
                                                                                 Path.Combine(MasterViewModel.RootPath, "Datas"));
                    if (result.IsError)
                    {
                        CoreMVVM.Log(result.Exception, true);
                        await NextStep(true);
                        return false;
                    }

                    //Enregistrement de la nouvelle version
                    MainViewModel.Instance.Versions.MediaGeneral = _definition.MediaGeneral.Version;
                }
                catch (Exception ex)
                {
                    //Début de traitement avec ou pas de connexion internet
                    CoreMVVM.Log(ex, true);
                    await NextStep(true);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Vérification de la mise à jour des médias IC
        /// </summary>
        /// <returns>Indication de réussite</returns>
        private async Task<bool> CheckMediaIC()
        {
            //Nettoyage des informations de progression
            ClearProgress();

            UpdateMessage("Vérification des médias IC.");

            //Chemin du répertoire du media IC
            string mediaDir = Path.Combine(MasterViewModel.RootPath, "Datas", Constants.MEDIAS_DIR_IC);

            //Si il est activé
            if (MainViewModel.Instance.Settings.MediaIC)
            {
                //Si mise à jour nécéssaire
                if (MainViewModel.Instance.Versions.MediaIC != _definition.MediaIC.Version || !Directory.Exists(mediaDir))
                {
                    if (Directory.Exists(mediaDir))
                        Directory.Delete(mediaDir, true);

                    UpdateMessage("Téléchargement des médias IC.");

                    //Téléchargement du média
                    try
                    {
                        RESTResult result = await SystemBLL.DownloadAndExtractImages(_definition.MediaIC.Url,
                                                                                     Path.Combine(MasterViewModel.RootPath, "Datas"));
                        if (result.IsError)
                        {
                            CoreMVVM.Log(result.Exception, true);
                            await NextStep(true);
                            return false;
                        }

                        //Enregistrement de la nouvelle version
                        MainViewModel.Instance.Versions.MediaIC = _definition.MediaIC.Version;
                    }
                    catch (Exception ex)
                    {
                        //Début de traitement avec ou pas de connexion internet
                        CoreMVVM.Log(ex, true);
                        await NextStep(true);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Vérification de la mise à jour des médias
        /// </summary>
        /// <returns>Indication de réussite</returns>
        private async Task<bool> CheckMediaNGC()
        {
            ClearProgress();
            UpdateMessage("Vérification des médias NGC.");
            
            string mediaDir = Path.Combine(MasterViewModel.RootPath, "Datas", Constants.MEDIAS_DIR_NGC);

            if (MainViewModel.Instance.Settings.MediaNGC)
            {
                if (MainViewModel.Instance.Versions.MediaNGC != _definition.MediaNGC.Version || !Directory.Exists(mediaDir))
                {
                    if (Directory.Exists(mediaDir))
                        Directory.Delete(mediaDir, true);

                    UpdateMessage("Téléchargement des médias NGC.");

                    try
                    {
                        RESTResult result = await SystemBLL.DownloadAndExtractImages(_definition.MediaNGC.Url,
                                                                                     Path.Combine(MasterViewModel.RootPath, "Datas"));
                        if (result.IsError)
                        {
                            CoreMVVM.Log(result.Exception, true);
                            await NextStep(true);
                            return false;
                        }

                        //Enregistrement de la nouvelle version
                        MainViewModel.Instance.Versions.MediaNGC = _definition.MediaNGC.Version;
                    }
                    catch (Exception ex)
                    {
                        //Début de traitement avec ou pas de connexion internet
                        CoreMVVM.Log(ex, true);
                        await NextStep(true);
                        return false;
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Vérification de la mise à jour des médias sh2
        /// </summary>
        /// <returns>Indication de réussite</returns>
        private async Task<bool> CheckMediaSH2()
        {
            //Nettoyage des informations de progression
            ClearProgress();

            UpdateMessage("Vérification des médias SH2.");

            //Chemin du répertoire du media SH2
            string mediaDir = Path.Combine(MasterViewModel.RootPath, "Datas", Constants.MEDIAS_DIR_SH2);

            //Si il est activé
            if (MainViewModel.Instance.Settings.MediaSH2)
            {
                //Si mise à jour nécéssaire
                if(MainViewModel.Instance.Versions.MediaSH2 != _definition.MediaSH2.Version || !Directory.Exists(mediaDir))
                {
                    if (Directory.Exists(mediaDir))
                        Directory.Delete(mediaDir, true);

                    UpdateMessage("Téléchargement des médias SH2.");

                    //Téléchargement du média
                    try
                    {
                        RESTResult result = await SystemBLL.DownloadAndExtractImages(_definition.MediaSH2.Url,
                                                                                     Path.Combine(MasterViewModel.RootPath, "Datas"));
                        if (result.IsError)
                        {
                            CoreMVVM.Log(result.Exception, true);
                            await NextStep(true);
                            return false;
                        }

                        //Enregistrement de la nouvelle version
                        MainViewModel.Instance.Versions.MediaSH2 = _definition.MediaSH2.Version;
                    }
                    catch (Exception ex)
                    {
                        //Début de traitement avec ou pas de connexion internet
                        CoreMVVM.Log(ex, true);
                        await NextStep(true);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Vérification de la mise à jour de l'auto updater
        /// </summary>
        /// <returns>Indication de réussite</returns>
        private async Task<bool> CheckUpdater()
        {
            //Nettoyage des informations de progression
            ClearProgress();

            UpdateMessage("Vérification de l'auto updater.");

            //Ecrasement obligatoire si pas de programme ou mise à jour nécéssaire
            bool overwrite = false;

            //Si programme présent
            string updater = Path.Combine(MasterViewModel.RootPath, "Updater", "BradaRa.AutoUpdater.exe");
            // The updater is downloaded when its executable is absent, or when CompareVersion
            // reports the published version against the recorded one.
            if(File.Exists(updater))
            {
                //Si mise à jour nécéssaire
                if(SystemBLL.CompareVersion(_definition.AutoUpdater.Version, MainViewModel.Instance.Versions.Updater))
                    overwrite = true;
            }
            else
                overwrite = true;

            //Si ecrasement nécéssaire
            if (overwrite)
            {
                UpdateMessage("Téléchargement de l'auto updater.");

                //Téléchargement du média
                RESTResult result = null;
                try
                {
                    result = await SystemBLL.DownloadAndExtractUpdater(_definition.AutoUpdater.Url, Path.Combine(MasterViewModel.RootPath, "Updater"));
                    if (result.IsError)
                    {
                        CoreMVVM.Log(result.Exception, true);
                        // Here a failed download stops the checks only if NextStep returns false.
                        // Otherwise ExecuteUpdate continues with the application check.
                        if(!await NextStep(true))
                            return false;
                    }
                }
                catch(Exception ex)
                {
                    //Début de traitement avec ou pas de connexion internet
                    CoreMVVM.Log(ex, true);
                    if(!await NextStep(true))
                        return false;
                }

                //Enregistrement de la nouvelle version si le téléchargement a réussi
                if (result != null && !result.IsError)
                    MainViewModel.Instance.Versions.Updater = _definition.AutoUpdater.Version;
            }
            return true;
        }

        /// <summary>
        /// Nettoyage des informations de progression
        /// </summary>
        private void ClearProgress()
        {
            FileCurrent = 0;
            FileMax = 0;
            Progress = 0;
        }

        /// <summary>
        /// Exécution des mises à jours
        /// </summary>
        private async Task<bool> ExecuteUpdate()
        {
            //Vérification de l'auto updater
            if (!await CheckUpdater())
                return false;

            //Vérification de l'application
            if (!await CheckApplication())
                return false;

            //Vérification de la mise à jour db
            if (!await CheckDatabase())
                return false;

            //Vérification de la mise à jour des médias généraux
            if (!await CheckMediaGeneral())
                return false;

            //Vérification de la mise à jour des médias Caldwsell
            if (!await CheckMediaCaldwell())
                return false;

            //Vérification de la mise à jour des médias IC
            if (!await CheckMediaIC())
                return false;

            //Vérification de la mise à jour des médias NGC
            if (!await CheckMediaNGC())
                return false;

            //Vérification de la mise à jour des médias SH2
            if (!await CheckMediaSH2())
                return false;

            return true;
        }

        /// <summary>
        /// Procédure suivante a exécuter
        /// </summary>
        /// <returns>Indication de réussite</returns>
        private async Task<bool> NextStep(bool internetInfo)
        {
            //Si message internet est demandé
            if (internetInfo)
            {
                //Affichage du message d'info sur absence d'internet
                if (await MainViewModel.Instance.NoInternetMessage())
                {
                    //Passage à la saisie de licence
                    Close(true);

                    //Changement d'étape
                    CoreMVVM.SafeUIDispatch(()=>
                    {
                        MainViewModel.Instance.StartupLicence();
                    });

                    //On quitte
                    return false;
                }
            }
            else
            {
                //Passage à la saisie de licence obligatoirement
                Close(true);

                //Changement d'étape
                CoreMVVM.SafeUIDispatch(()=>
                {
                    MainViewModel.Instance.StartupLicence();
                });

                //On quitte
                return false;

            }

            return true;
        }

        /// <summary>
        /// Traitement de la progression du téléchargement
        /// </summary>
        /// <param name="totalFileSize">Taile totale du contenu</param>
        /// <param name="totalBytesDownloaded">Nombre de Bytes téléchargés à ce jour</param>
        /// <param name="progressPercentage">Pourcentage de chargement</param>
        private void RESTHelperProgressChanged(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage)
        {
            // Both try blocks swallow errors, so a failed progress refresh never reaches the
            // download engine.
            try
            {
                CoreMVVM.SafeUIDispatch(()=>
                {
                    try
                    {
                        //Rafraichissement des informations
                        Progress = (progressPercentage.HasValue) ? progressPercentage.Value : 0;
                        // Sizes are shown in megabytes of 1,000,000 bytes, using integer division,
                        // so 2,500,000 bytes shows as 2. When the total size is unknown, FileMax
                        // follows the bytes downloaded so far and equals FileCurrent. A missing
                        // percentage shows as 0.
                        FileMax = (totalFileSize.HasValue) ? (totalFileSize.Value / 1000000) : (totalBytesDownloaded / 1000000);
                        FileCurrent = totalBytesDownloaded / 1000000;
                    }
                    catch(Exception)
                    {
                        //Rien à faire de plus...
                    }
                });
            }
            catch(Exception)
            {
                //Rien à faire de plus...
            }
        }

        /// <summary>
        /// Démarrage du traitement
        /// </summary>
        private async void StartUpdate()
        {
            try
            {
                //Nettoyage des informations de progression
                ClearProgress();

                //Si il y a une base de donnée
                bool database = File.Exists(Path.Combine(MasterViewModel.RootPath, "Datas", "Database.db"));
    
                UpdateMessage("Téléchargement des informations de mise à jour.");

                //Téléchargement des informations sur les mise à jour
                RESTResult<UpdaterDefinitionDTO> response = null;
                try
                {
                    // response stays null only when this call throws, and that path always
                    // returns, so response is non-null below.
                    response = await SystemBLL.GetUpdateInfos();
                }
                catch(Exception ex)
                {
                    CoreMVVM.Log(ex, true);

                    //Si pas de base de donnée, on ne peut pas continuer, il doit y avoir internet obligatoirement
                    if (!database)
                    {
                        await CoreMVVM.ShowErrorAsync("Vous n'avez pas encore téléchargé les informations de la base de données, mais l'accès à Internet semble indisponible. L'application ne peut se lancer dans ces conditions.");
                        CoreMVVM.Quit();
                        return;
                    }
                    else
                    {
                        //Début de traitement avec pas de connexion internet
                        await NextStep(true);
                        return;
                    }
                }

                //Si erreur sur téléchargement
                if (response.IsError)
                {
                    //Si pas de base de donnée, on ne peut pas continuer, il doit y avoir internet obligatoirement
                    if (!database)
                    {
                        await CoreMVVM.ShowErrorAsync("Vous n'avez pas encore téléchargé les informations de la base de données, mais l'accès à Internet semble indisponible. L'application ne peut se lancer dans ces conditions.");
                        CoreMVVM.Log(response.Exception, true);
                        CoreMVVM.Quit();
                        return;
                    }
                    else
                    {
                        //Début de traitement avec pas de connexion internet
                        CoreMVVM.Log(response.Exception, true);
                        await NextStep(true);
                        return;
                    }
                }

                //Récupération des informations de mise à jour
                _definition = response.Result;

                //Exécution des mises à jour
                if (await ExecuteUpdate())
                    await NextStep(false);
            }
            catch (Exception ex)
            {
                await CoreMVVM.ShowErrorAsync(ex, false);
                CoreMVVM.Quit();
            }
        }

        /// <summary>
        /// Mise à jour du message
        /// </summary>
        /// <param name="message">Message</param>
        private void UpdateMessage(string message)
        {
            // UpdateMessage is called from the worker thread, so Message is assigned through
            // SafeUIDispatch.
            CoreMVVM.SafeUIDispatch(()=>
            {
                Message = message;
            });
        }
    }
}
