using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows.Input;

using Microsoft.Win32;

using BradaRa.Client.DataModels;
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.ViewModels.Popups
{
    /// <summary>
    /// Représente le modèle de vue pour la popup d'import/export des sites d'observation.
    /// </summary>
    public sealed class SiteImportExportViewModel : PopupViewModel
    {
        #region Champs privés...
        /// <summary>
        /// Fixed at construction. There is no setter.
        /// </summary>
        private bool _importMode;                           //Si true, mode import, si false mode export.
        private string _fileImport;                         //Le chemin et nom du fichier à importer.
        /// <summary>
        /// Null in import mode until a valid file is loaded, and reset to null when the file holds
        /// no site.
        /// </summary>
        private List<ObservationSiteDataModel> _sites;      //Les sites en cours d'import/export.
        private RelayCommand _fileImportCommand;            //Commande de sélection du fichier d'import.
        private RelayCommand _selectAllCommand;             //Commande permettant de sélectionner tout.
        private RelayCommand _unselectAllCommand;           //Commande permettant de déselectionner tout.
        #endregion

        #region Propriétés d'interfaces...
        /// <summary>
        /// Obtient ou définie le chemin et nom du fichier à importer.
        /// </summary>
        public string FileImport
        {
            get { return _fileImport; }
            set
            {
                if (_fileImport != value)
                {
                    _fileImport = value;
                    OnPropertyChanged("FileImport");
                }
            }
        }

        /// <summary>
        /// Obtient la commande de sélection du fichier d'import.
        /// </summary>
        public ICommand FileImportCommand
        { get { return _fileImportCommand; } }

        /// <summary>
        /// Obtient le mode de la popup, si true, import, si false export.
        /// </summary>
        public bool ImportMode
        { get { return _importMode; } }

        /// <summary>
        /// Obtient si les cibles sélectionnées sont valides pour l'action.
        /// </summary>
        public bool IsValid
        {
            get 
            {
                // False when there is no list or no site is selected, which disables validation.
                bool valid = false;
                if (_sites != null) 
                {
                    foreach (ObservationSiteDataModel site in _sites)
                    {
                        valid |= site.IsSelected;
                    }
                }
                return valid;
            }
        }

        /// <summary>
        /// Obtient ou définie les sites en cours d'import/export.
        /// </summary>
        public List<ObservationSiteDataModel> Sites
        {
            get { return _sites; }
            set
            {
                if (_sites != value)
                {
                    // Detaches handlers from the previous list before replacing it. The new list
                    // is not bound here, so callers call BindEvents(true) afterwards.
                    BindEvents(false);

                    _sites = value;
                    OnPropertyChanged("Sites");
                    OnPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Obtient la commande permettant de sélectionner tout.
        /// </summary>
        public ICommand SelectAllCommand
        { get { return _selectAllCommand; } }

        /// <summary>
        /// Obtient la commande permettant de déselectionner tout.
        /// </summary>
        public ICommand UnselectAllCommand
        { get { return _unselectAllCommand; } }
        #endregion

        #region Constructeur...
        /// <summary>
        /// Constructeur de la classe <see cref="SiteImportExportViewModel"/>.
        /// </summary>
        /// <param name="isImport">Si true, mode import, sinon mode export.</param>
        public SiteImportExportViewModel(bool isImport) 
        {
            // Export mode fills the list immediately. Import mode waits for the user to pick a
            // file.
            _importMode = isImport;
            if (!isImport)
                SetupExport();
        }
        #endregion

        #region Redéfinitions...
        /// <summary>
        /// Detaches from the site models, which in export mode are the objects held by the
        /// settings.
        /// </summary>
        protected override void OnDispose()
        {
            BindEvents(false);
        }

        protected override void OnInitializeCommand()
        {
            _fileImportCommand = new RelayCommand(OnFileImportCommandExecute);
            _selectAllCommand = new RelayCommand(OnSelectAllCommandExecute);
            _unselectAllCommand = new RelayCommand(OnUnselectAllCommandExecute);
        }

        protected override void OnInitializeKeyStates()
        {
            _keyStates = new System.Collections.Generic.List<KeyState>();
            _keyStates.Add(new KeyState(System.Windows.Input.Key.Escape, CancelCommand));            
        }

        protected override void OnValidateCommandExecute(object parameter)
        {
            try
            {
                // Only selected sites are added. Their IDs were replaced at load time, so the same
                // file imported twice adds the sites twice.
                if (_importMode)
                {
                    //On importe les sites dans la liste.
                    foreach (ObservationSiteDataModel site in _sites)
                    {
                        if (site.IsSelected)
                            MainViewModel.Instance.Source.Settings.Sites.Add(site);
                    }

                    //Sauvegarde des données.
                    MainViewModel.Instance.Source.Settings.Save();
                }
                else
                {
                    //Sauvegarde dans un fichier json à l'emplacement choisi.
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.DefaultExt = "bae";
                    // The default name carries a timestamp built only from digits, '-' and '_',
                    // characters allowed in Windows file names.
                    dlg.FileName = "BA_SitesExport_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".bae";
                    dlg.Filter = "BradaRa Export (*.bae)|*.bae";
                    dlg.Title = "Enregistrez le fichier d'export vers...";

                    // ShowDialog returns bool?. Null or false means the user cancelled, and the
                    // popup stays open.
                    if (dlg.ShowDialog() != true)
                        return;

                    //Création de la liste d'export.
                    List<ObservationSite> export = new List<ObservationSite>();
                    foreach(ObservationSiteDataModel site in _sites)
                    {
                        if (site.IsSelected)
                            export.Add(site.GetData());
                    }

                    //Sauvegarde.
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // Same serializer and type as SetupImport reads, so export and import must
                        // change together to stay compatible.
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<ObservationSite>));
                        ser.WriteObject(stream, export);
                        // WriteObject leaves the position at the end of the stream. Without
                        // rewinding, ReadToEnd returns an empty string.
                        stream.Seek(0, SeekOrigin.Begin);

                        using (StreamReader sr = new StreamReader(stream))
                        {
                            string save = sr.ReadToEnd();
                            // WriteAllText overwrites any existing file at the chosen path.
                            File.WriteAllText(dlg.FileName, save);
                        }
                    }
                }

                //On ferme la popup.
                Close(true);
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex); }
        }
        #endregion

        #region Méthodes privées
        /// <summary>
        /// Binding sur les évènements changement de données.
        /// </summary>
        /// <param name="toBind">Si true, on bind sur les évènements sinon on debind.</param>
        private void BindEvents(bool toBind)
        {
            // Nothing to bind before an import file is loaded or after a rejected one.
            if (_sites == null) 
                return;

            foreach (ObservationSiteDataModel site in _sites)
            {
                // The same method attaches and detaches, so the list used for both must be the
                // same one.
                if (toBind)
                    site.PropertyChanged += OnItemPropertyChanged;
                else
                    site.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        /// <summary>
        /// Commande permettant de sélectionner le fichier d'import.
        /// </summary>
        /// <param name="parameter">Le paramètre de la commande.</param>
        private void OnFileImportCommandExecute(object parameter)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.DefaultExt = "bae";
                dlg.Filter = "BradaRa Export (*.bae)|*.bae";
                dlg.Title = "Sélectionnez le fichier d'import site...";

                // The file is loaded only when the dialog is confirmed. Read or parse errors in
                // SetupImport land in the catch below and leave Sites as it was.
                if (dlg.ShowDialog() == true)
                {
                    FileImport = dlg.FileName;
                    SetupImport();
                }
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex); }
        }

        /// <summary>
        /// Evènement lorsque un élément en cours de traitement à changé.
        /// </summary>
        /// <param name="sender">L'originateur de l'évènement.</param>
        /// <param name="e">Les paramètres attachés à l'évènement.</param>
        private void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only selection changes affect IsValid.
                if (e.PropertyName == "IsSelected")
                    OnPropertyChanged("IsValid");
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex); }
        }

        /// <summary>
        /// Commande pour sélectionner tout.
        /// </summary>
        /// <param name="parameter">Le paramètre de la commande.</param>
        private void OnSelectAllCommandExecute(object parameter)
        {
            try
            {
                // Also reached in import mode before any file is loaded. The catch then reports
                // the error.
                foreach (ObservationSiteDataModel site in _sites)
                {
                    site.IsSelected = true;
                }
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex); }
        }
        
        /// <summary>
        /// Commande pour déselectionner tout.
        /// </summary>
        /// <param name="parameter">Le paramètre de la commande.</param>
        private void OnUnselectAllCommandExecute(object parameter)
        {
            try
            {
                foreach (ObservationSiteDataModel site in _sites)
                {
                    site.IsSelected = false;
                }
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex); }
        }

        /// <summary>
        /// Mise en place des données pour export.
        /// </summary>
        private void SetupExport()
        {
            // The export list holds the same objects as the settings collection, so marking them
            // selected here changes them there too.
            _sites = new List<ObservationSiteDataModel>();
            foreach (ObservationSiteDataModel site in MainViewModel.Instance.Source.Settings.Sites)
            {
                site.IsSelected = true;
                _sites.Add(site);
            }

            // _sites is assigned directly, bypassing the Sites setter, so IsValid has to be
            // announced here.
            OnPropertyChanged("IsValid");
            BindEvents(true);
        }

        /// <summary>
        /// Mise en place des données pour l'import.
        /// </summary>
        private void SetupImport()
        {
            //Chargement du fichier, test de validité état interne et de contenu, si nok on prévient et on quitte.
            List<ObservationSite> import = new List<ObservationSite>();
            // ReadObject throws on content that is not the expected JSON. The null check below
            // covers a file containing the JSON value null.
            using (FileStream fs = File.OpenRead(_fileImport))
            {
                import = (List<ObservationSite>)new DataContractJsonSerializer(typeof(List<ObservationSite>)).ReadObject(fs);
            }

            // An empty or null list is reported and clears Sites, which makes IsValid false.
            if (import == null || import.Count < 1)
            {
                CoreMVVM.ShowInformation("Il semblerais que ce fichier ne soit pas un fichier d'export valide, ou ne contient aucun site.");
                Sites = null;
                return;
            }

            //Si la structure et les données du fichier à importer est ok.
            List<ObservationSiteDataModel> sites = new List<ObservationSiteDataModel>();
            foreach (ObservationSite site in import)
            {
                ObservationSiteDataModel dm = new ObservationSiteDataModel(site);
                dm.ID = Guid.NewGuid();                    //Esquive du contrôle de présence.
                sites.Add(dm);
            }

            // The setter unbinds the previous list. The new one is bound right after.
            Sites = sites;
            BindEvents(true);
        }
        #endregion
    }
}
