using System;
using System.Threading;

using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;
using System.Collections.Generic;
using System.IO;

namespace BradaRa.Client.ViewModels.Popups
{
    /// <summary>
    /// Popup that copies every referential table into the source database on a background thread,
    /// then hands over to the final startup step. Progress counts copied rows against Maximum.
    /// </summary>
    public sealed class SyncSourceRefPopupViewModel : PopupViewModel
    {
        private double _progress;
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

        private double _maximun;
        public double Maximum
        {
            get
            {
                return _maximun;
            }
            set
            {
                if(_maximun != value)
                {
                    _maximun = value;
                    OnPropertyChanged("Maximum");
                }
            }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public SyncSourceRefPopupViewModel()
        {
            // Maximum starts at 1 rather than 0, so the progress range is never zero before
            // GetMaximun supplies the real count.
            _progress = 0;
            _maximun = 1;
        }

        /// <summary>
        /// Commandes sur le chargement de la fenêtre
        /// </summary>
        /// <param name="parameter">Paramètres de la commande</param>
        protected override async void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                // The copy runs on its own thread so the window stays responsive. IsBackground
                // lets the process exit without waiting for it.
                Thread thread = new Thread(new ThreadStart(StartSync))
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Normal
                };
                thread.Start();

            }
            catch (Exception ex)
            {
                // Only a failure to create or start the thread lands here; errors inside StartSync
                // are handled there.
                await CoreMVVM.ShowErrorAsync(ex, false);
                CoreMVVM.Quit();
            }
        }

        /// <summary>
        /// Obtient le nombre maximum d'élément à traiter
        /// </summary>
        private void GetMaximun()
        {
            //Calcul du nombre d'élément à traiter
            Int64 max = 0;
            // The total is the sum of the row counts of the seven tables copied in StartSync. Each
            // Sync method advances Progress by one per row, or by the batch size for targets, so
            // Progress should end equal to Maximum. For example, counts of 10, 88, 4, 4, 5000, 12
            // and 3 give 5121.
            max += MainViewModel.Instance.Referential.Commands.CatalogCount();
            max += MainViewModel.Instance.Referential.Commands.ConstellationCount();
            max += MainViewModel.Instance.Referential.Commands.QuadrantCount();
            max += MainViewModel.Instance.Referential.Commands.SeasonCount();
            max += MainViewModel.Instance.Referential.Commands.TargetCount();
            max += MainViewModel.Instance.Referential.Commands.TypeCount();
            max += MainViewModel.Instance.Referential.Commands.ZoneCount();
            SetMaximun(max);
        }

        /// <summary>
        /// Traitement d'un répertoire invalide dans les cibles
        /// </summary>
        /// <param name="sourceDirectory">Répertoire des cibles</param>
        private void ProcessInvalidTargetDirectory(string sourceDirectory)
        {
            //Si le répertoire est absent
            if (!Directory.Exists(sourceDirectory))
                return;

            //Traitement des sous répertoires
            string[] directories = Directory.GetDirectories(sourceDirectory);
            foreach (string directory in directories)
            {
                // Every '-', '/' and space is removed, so "M-31 b" becomes "M31b". Names that are
                // already clean are left alone.
                DirectoryInfo info = new DirectoryInfo(directory);
                string goodName = info.Name.Replace("-", "").Replace("/", "").Replace(" ", "");


                if (info.Name != goodName)
                {
                    string newDirectory = Path.Combine(sourceDirectory, goodName);
                    // Directory.Move throws if the target name already exists. The exception
                    // propagates to StartSync, which shows it and quits.
                    Directory.Move(directory, newDirectory);
                }
            }
        }

        /// <summary>
        /// Traitement des ID invalide dans sources
        /// </summary>
        private void ProcessInvalidTargetID()
        {
            //Modification des ID invalides dans sources
            MainViewModel.Instance.Source.Commands.UpdateInvalidID();

            //Obtention du référentiel du catalogue
            DataRefCatalog catalog = MainViewModel.Instance.Source.Commands.ReferentialCatalogByID(2);
            //Renommage des répertoires des Lights et results
            string directory = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Light", catalog.Directory);
            // Renaming always applies to the Light and Result folders under PathAstro. The copies
            // under PathSave are renamed only when auto-save is possible.
            ProcessInvalidTargetDirectory(directory);
            directory = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Result", catalog.Directory);
            ProcessInvalidTargetDirectory(directory);
            if (MainViewModel.Instance.Settings.AutoSavePossible())
            {
                directory = Path.Combine(MainViewModel.Instance.Settings.PathSave, "Light", catalog.Directory);
                ProcessInvalidTargetDirectory(directory);
                directory = Path.Combine(MainViewModel.Instance.Settings.PathSave, "Result", catalog.Directory);
                ProcessInvalidTargetDirectory(directory);
            }

            //Obtention du référentiel du catalogue
            catalog = MainViewModel.Instance.Source.Commands.ReferentialCatalogByID(7);
            //Renommage des répertoires des Lights et results
            directory = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Light", catalog.Directory);
            ProcessInvalidTargetDirectory(directory);
            directory = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Result", catalog.Directory);
            ProcessInvalidTargetDirectory(directory);
            if (MainViewModel.Instance.Settings.AutoSavePossible())
            {
                directory = Path.Combine(MainViewModel.Instance.Settings.PathSave, "Light", catalog.Directory);
                ProcessInvalidTargetDirectory(directory);
                directory = Path.Combine(MainViewModel.Instance.Settings.PathSave, "Result", catalog.Directory);
                ProcessInvalidTargetDirectory(directory);
            }

            //Sauvegarde
            MainViewModel.Instance.AutoSaveDb();
        }

        /// <summary>
        /// Modifie la valeur maximale
        /// </summary>
        /// <param name="value">Nouvelle valeur</param>
        private void SetMaximun(double value)
        {
            // SetMaximun and SetProgress are called from the worker thread, so the bound
            // properties are assigned through SafeUIDispatch.
            CoreMVVM.SafeUIDispatch(()=>{
                Maximum = value;
            });
        }

        /// <summary>
        /// Modifie la progression
        /// </summary>
        /// <param name="value">Nouvelle valeur</param>
        private void SetProgress(double value)
        {
            CoreMVVM.SafeUIDispatch(()=>
            {
                Progress = value;
            });
        }

        /// <summary>
        /// Démarrage du traitement
        /// </summary>
        private async void StartSync()
        {
            // StartSync runs on the worker thread. Any exception from cleaning, counting, copying
            // or renaming shows an error and quits the application.
            try
            {
                //Nettoyage des référentiels
                MainViewModel.Instance.Source.Commands.ReferentialClean();

                //Obtention du nombre d'élément à traiter
                GetMaximun();

                //Traitement des différentes tables
                SyncRefCatalog();
                // Targets are copied last and are the only table sent in batches.
                SyncRefQuadrant();
                SyncRefSeason();
                SyncRefType();
                SyncRefZone();
                SyncRefConstellation();
                SyncRefTarget();

                //Si présence d ecible avec ID invalide
                if(MainViewModel.Instance.Source.Commands.GetInvalidTargets().Count > 0)
                {
                    //Traitement
                    ProcessInvalidTargetID();
                }

                //Modification de la version du référentiel
                string version = MainViewModel.Instance.Referential.Commands.GetParameter("REF_Version");
                // Deleting and then adding replaces any earlier REF_Version in the source with the
                // referential value.
                MainViewModel.Instance.Source.Commands.ParameterDelete("REF_Version");
                MainViewModel.Instance.Source.Commands.ParameterAdd("REF_Version", version);

                //Sauvegrade de la BD
                MainViewModel.Instance.AutoSaveDb();

                //Passage au démarrage final
                CoreMVVM.SafeUIDispatch(()=>
                {
                    MainViewModel.Instance.StartupFinal();
                });

                //Fermeture de cette fenêtre
                Close(true);
            }
            catch (Exception ex)
            {
                await CoreMVVM.ShowErrorAsync(ex, false);
                CoreMVVM.Quit();
            }
        }

        /// <summary>
        /// Copie des catalogues
        /// </summary>
        private void SyncRefCatalog()
        {
            //Pour chaque catalogue
            IList<DataRefCatalog> list = MainViewModel.Instance.Referential.Commands.CatalogList();
            foreach (DataRefCatalog catalog in list)
            {
                MainViewModel.Instance.Source.Commands.ReferentialCatalogAdd(catalog);

                //Mise à jour de la progression
                SetProgress(_progress + 1);
            }
        }

        /// <summary>
        /// Copie des constellations
        /// </summary>
        private void SyncRefConstellation()
        {
            //Pour chaque constellation
            IList<DataRefConstellation> list = MainViewModel.Instance.Referential.Commands.ConstellationList();
            foreach (DataRefConstellation data in list)
            {
                MainViewModel.Instance.Source.Commands.ReferentialConstellationAdd(data);

                //Mise à jour de la progression
                SetProgress(_progress + 1);
            }
        }

        /// <summary>
        /// Copie des quadrants
        /// </summary>
        private void SyncRefQuadrant()
        {
            //Pour chaque quadrant
            IList<DataRefQuadrant> list = MainViewModel.Instance.Referential.Commands.QuadrantList();
            foreach (DataRefQuadrant data in list)
            {
                MainViewModel.Instance.Source.Commands.ReferentialQuadrantAdd(data);

                //Mise à jour de la progression
                SetProgress(_progress + 1);
            }
        }

        /// <summary>
        /// Copie des saisons
        /// </summary>
        private void SyncRefSeason()
        {
            //Pour chaque saison
            IList<DataRefSeason> list = MainViewModel.Instance.Referential.Commands.SeasonList();
            foreach (DataRefSeason data in list)
            {
                MainViewModel.Instance.Source.Commands.ReferentialSeasonAdd(data);

                //Mise à jour de la progression
                SetProgress(_progress + 1);
            }
        }

        /// <summary>
        /// Copie des cibles
        /// </summary>
        private void SyncRefTarget()
        {
            // Targets are sent in batches of 500. For example, 1234 targets give batches of 500,
            // 500 and 234, and Progress advances by each batch size.
            List<DataRefTarget> datas = new List<DataRefTarget>();
            IList<DataRefTarget> list = MainViewModel.Instance.Referential.Commands.TargetList();
            foreach (DataRefTarget data in list)
            {
                datas.Add(data);
                if(datas.Count >= 500)
                {
                    MainViewModel.Instance.Source.Commands.ReferentialTargetAddBatch(datas);
                    SetProgress(_progress + datas.Count);
                    datas.Clear();

                }
            }

            // The remainder is flushed only if it is non-empty, so an empty list or an exact
            // multiple of 500 never sends an empty batch.
            if(datas.Count > 0)
            {
                MainViewModel.Instance.Source.Commands.ReferentialTargetAddBatch(datas);
                SetProgress(_progress + datas.Count);
                datas.Clear();
            }
        }

        /// <summary>
        /// Copie des types
        /// </summary>
        private void SyncRefType()
        {
            //Pour chaque type de source
            IList<DataRefType> list = MainViewModel.Instance.Referential.Commands.TypeList();
            foreach (DataRefType data in list)
            {
                MainViewModel.Instance.Source.Commands.ReferentialTypeAdd(data);

                //Mise à jour de la progression
                SetProgress(_progress + 1);
            }
        }

        /// <summary>
        /// Copie des zones
        /// </summary>
        private void SyncRefZone()
        {
            //Pour chaque zone
            IList<DataRefZone> list = MainViewModel.Instance.Referential.Commands.ZoneList();
            foreach (DataRefZone data in list)
            {
                MainViewModel.Instance.Source.Commands.ReferentialZoneAdd(data);

                //Mise à jour de la progression
                SetProgress(_progress + 1);
            }
        }
    }
}
