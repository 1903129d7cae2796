using System;
using System.Threading.Tasks;

using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;
using BradaRa.Common.RESTEngine;
using BradaRa.Common.Updater;

namespace BradaRa.Client.ViewModels.Popups
{
    /// <summary>
    /// Représente le modèle de vue pour la popup de gestion des mise à jours du logiciel.
    /// </summary>
    public sealed class UpdateRightPopupViewModel : PopupViewModel
    {
        #region Champs privés...
        /// <summary>
        /// Download percentage shown by the progress bar, 0 when unknown.
        /// </summary>
        private double _progress;                                   //La valeur de progression.
        /// <summary>
        /// Size in megabytes, despite the name, as computed in RESTHelperProgressChanged.
        /// </summary>
        private double _fileMax;                                    //Le nombre max de fichier à traiter.
        private double _fileCurrent;                                //Le nombre de fichier en cours de traitement.
        private string _message;                                    //Message de traitement minimaliste.
        private UpdaterDefinitionDTO _definition;                   //Définition informations update.
        #endregion

        #region Propriétés d'interfaces...
        /// <summary>
        /// Obtient ou définie le nombre de fichier en cours de traitement.
        /// </summary>
        public double FileCurrent
        {
            get { return _fileCurrent; }
            set
            {
                if (_fileCurrent != value)
                {
                    _fileCurrent = value;
                    OnPropertyChanged("FileCurrent");
                }
            }
        }

        /// <summary>
        /// Obtient ou définie le nombre max de fichier à traiter.
        /// </summary>
        public double FileMax
        {
            get { return _fileMax; }
            set
            {
                if (_fileMax != value)
                {
                    _fileMax = value;
                    OnPropertyChanged("FileMax");
                }
            }
        }

        /// <summary>
        /// Obtient ou définie le message de traitement en cours.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Obtient ou définie la valeur de progression en cours.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }
        #endregion

        #region Constructeur...
        /// <summary>
        /// Constructeur de la classe <see cref="UpdateRightPopupViewModel"/>.
        /// </summary>
        public UpdateRightPopupViewModel()
        {
            _message = "Initialisation";
            _progress = 0.0;

            _fileCurrent = 0.0;
            _fileMax = 0.0;

            // Static event, so this handler keeps the popup reachable until OnDispose removes it.
            RESTHelper.ProgressChanged += RESTHelperProgressChanged;
        }
        #endregion

        #region Redéfinitions...
        protected override void OnDispose()
        {
            RESTHelper.ProgressChanged -= RESTHelperProgressChanged;
        }

        /// <summary>
        /// The update runs on its own background thread. IsBackground lets the process exit without
        /// waiting for it.
        /// </summary>
        protected override async void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                //Exécution du processus de mise à jour dans un thread bloquant.
                System.Threading.Thread thread = new System.Threading.Thread(StartUpdate);
                thread.IsBackground = true;
                thread.Priority = System.Threading.ThreadPriority.Normal;
                thread.Start();
            }
            catch (Exception ex)
            {
                await CoreMVVM.ShowErrorAsync(ex);
                CoreMVVM.Quit();
            }
        }
        #endregion

        #region Méthodes privées
        /// <summary>
        /// Contrôle et traite la mise à jour des médias pour les cartes GAG.
        /// </summary>
        private async Task CheckMediaRight1()
        {
            ClearProgress();
            UpdateMessage("Vérification des médias pour les cartes GAG.");

            // Media are refreshed only when the installed version differs from the server one.
            if (MainViewModel.Instance.Versions.MediaRight1 != _definition.MediaRight1.Version)
            {
                //Nettoyage du répertoire des images.
                string root = System.IO.Path.Combine(MasterViewModel.RootPath, "Datas", Constants.MEDIAS_DIR_MAPS);
                // The whole maps media folder is deleted before downloading. If the download then
                // fails, the folder stays missing.
                if (System.IO.Directory.Exists(root))
                    System.IO.Directory.Delete(root, true);

                //Déclanchement du DL et de l'extraction des fichiers.
                UpdateMessage("Téléchargement des médias pour les cartes GAG.");

                //On DL les fichiers et on extrait tout ca où il faut.
                RESTResult result = await SystemBLL.DownloadAndExtractImages(_definition.MediaRight1.Url, System.IO.Path.Combine(MasterViewModel.RootPath, "Datas"));
                // On failure the stored version is left unchanged, so the next start tries again.
                if (result.IsError)
                {
                    await CoreMVVM.ShowErrorAsync(result.Exception);
                    return;
                }

                // The version is recorded only after a successful download and extraction.
                MainViewModel.Instance.Versions.MediaRight1 = _definition.MediaRight1.Version;
            }
        }

        /// <summary>
        /// Nettoyage des informations de progression.
        /// </summary>
        private void ClearProgress()
        {
            // Resets the counters between steps so one step's progress is not shown for the next.
            FileCurrent = 0.0;
            FileMax = 0.0;
            Progress = 0.0;
        }

        /// <summary>
        /// Exécution de la mise à jour, renvoi true si on continue le processus, sinon false.
        /// </summary>
        private async Task<bool> ExecuteUpdate()
        {
            //Mise à jour des médias pour GAG, si demandé évidement.
            if (MainViewModel.Instance.LicenceManager.HaveLicence &&
                MainViewModel.Instance.LicenceManager.CheckRight(Common.Licencing.BradaRaRights.RIGHT1) &&
                MainViewModel.Instance.Params.MapGAG)
            {
                // Runs only with a licence, RIGHT1 and the MapGAG parameter all set. In every path
                // shown, this method returns true.
                await CheckMediaRight1();
            }

            //Fin des traitements, donc continu
            return true;
        }

        /// <summary>
        /// Evènement déclenché lorsque le progrès d'un flux a changé.
        /// </summary>
        /// <param name="totalFileSize">La taille totale du fichier, null si inconnu.</param>
        /// <param name="totalBytesDownloaded">Le total d'octet téléchargé.</param>
        /// <param name="progressPercentage">Le pourcentage du total téléchargé.</param>
        private void RESTHelperProgressChanged(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage)
        {
            try
            {
                // The event can be raised off the UI thread, so property updates are dispatched to
                // it. Errors are swallowed so a progress report never breaks a download.
                CoreMVVM.SafeUIDispatch
                (
                    () =>
                    {
                        try
                        {
                            // A missing percentage is shown as 0.
                            Progress = (progressPercentage == null) ? 0.0 : progressPercentage.Value;
                            // Bytes to megabytes (10^6) with integer division, e.g. 2,500,000
                            // bytes gives 2. When the total size is unknown, the bytes received so
                            // far serve as the maximum.
                            FileMax = (totalFileSize == null) ? totalBytesDownloaded / 1000000 : totalFileSize.Value / 1000000;
                            FileCurrent = totalBytesDownloaded / 1000000;
                        }
                        catch (Exception) { }
                    }
                );
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Démarrage de la mise à jour.
        /// </summary>
        private async void StartUpdate()
        {
            try
            {
                //On nettoie les informations de progrès.
                ClearProgress();
                UpdateMessage("Téléchargement des informations de mise à jour.");

                //On récupère les informations de mise à jour.
                RESTResult<UpdaterDefinitionDTO> result = await SystemBLL.GetUpdateInfos();
                // A failed request goes to the catch, which shows the error and quits the
                // application.
                if (result.IsError)
                    throw result.Exception;

                _definition = result.Result;

                //Execution des opérations de mise à jours si on a bien les infos.
                if (!result.IsError)
                {
                    if (!await ExecuteUpdate())
                    {
                        //On ferme la fenêtre.
                        Close(true);

                        //Arrêt du logiciel si le process à foiré.
                        CoreMVVM.Quit();
                        return;
                    }
                }
                else
                {
                    CoreMVVM.Log(result.Exception, true);
                }

                //On ferme la fenêtre.
                Close(true);

                //Mise à jour terminée, on démarre le logiciel.
                CoreMVVM.SafeUIDispatch(delegate
                     {
                         // The application is started on the UI thread, after this popup has been
                         // closed.
                         MainViewModel.Instance.StartApplication();
                     }
                 );
            }
            catch (Exception ex)
            {
                // Any failure in the update sequence ends the application.
                await CoreMVVM.ShowErrorAsync(ex);
                CoreMVVM.Quit();
            }
            finally
            {
                // Set in every case, after success, early return or failure alike.
                MainViewModel.Instance.LicenceManager.DataDownloaded = true;
            }
        }

        /// <summary>
        /// Met à jour le message en cours de traitement.
        /// </summary>
        /// <param name="message">Le message en cours de traitement.</param>
        private void UpdateMessage(string message) 
        {
            // Called from the update thread, so the message is set through the UI dispatcher.
            CoreMVVM.SafeUIDispatch(delegate
                 {
                     Message = message;
                 }
             );
        }
        #endregion
    }
}
