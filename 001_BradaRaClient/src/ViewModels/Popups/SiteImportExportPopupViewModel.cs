/*
 * Lets the user pick sites and either export them to a JSON file or import them from one. The mode
 * is fixed when the popup is built. In export mode the site list comes from the source commands
 * when the popup loads. In import mode the list comes from a file the user chooses through
 * FileImportCommand. Each SourceSiteDataModel carries its own IsSelected flag, and IsValid is
 * derived from those flags; it is refreshed when Sites is replaced or when a SiteSelectionChanged
 * signal arrives. Validate acts only on the selected sites and then closes the popup, and
 * OnDispose disposes every listed site.
 */
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
    #region Class

    /// <summary>
    /// Classe representant la vue ImportExportSitePopup.
    /// </summary>
    public sealed class SiteImportExportPopupViewModel : Core.PopupViewModel
    {
        #region Fields

        /// <summary>
        /// Set once by the constructor (true = import, false = export). No setter exists, so
        /// ImportMode never raises a change notification.
        /// </summary>
        private bool _importMode;
        /// <summary>
        /// Path chosen in the open dialog. SetupImport reads the JSON from this path.
        /// </summary>
        private string _fileImport;
        /// <summary>
        /// Null until SetupExport runs or SetupImport succeeds, and set back to null when an import
        /// file holds no site. The popup owns these items and disposes them in OnDispose.
        /// </summary>
        private ObservableCollection<SourceSiteDataModel> _sites;
        /// <summary>
        /// Created in OnInitializeCommand. OnInitializeKeyStates passes the current values of the
        /// select and unselect fields into KeyState, so those key states hold null commands if they
        /// are built before OnInitializeCommand runs.
        /// </summary>
        private Core.RelayCommand _fileImportCommand;
        private Core.RelayCommand _selectAllCommand;
        private Core.RelayCommand _unselectAllCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Permet de definir le fichier d'import.
        /// </summary>
        public string FileImport
        {
            get => _fileImport;
            set
            {
                if (_fileImport != value)
                {
                    _fileImport = value;
                    OnPropertyChanged(nameof(FileImport));
                }
            }
        }

        /// <summary>
        /// Permet de definir la commande d'import d'un fichier.
        /// </summary>
        public ICommand FileImportCommand
        {
            get => _fileImportCommand;
        }

        /// <summary>
        /// Permet de definir le mode d'affichage.
        ///     false = export / true = import.
        /// </summary>
        public bool ImportMode
        {
            get => _importMode;
        }

        /// <summary>
        /// Permet de savoir si le popup est valide pour l'action.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // ORs every site's flag, so one selected site makes the result true. Example:
                // flags false, true, false give false|true|false = true. A null or empty list
                // gives false, which also blocks Validate.
                bool _result = false;

                if (_sites != null)
                {
                    foreach (SourceSiteDataModel _site in _sites)
                    {
                        _result |= _site.IsSelected;
                    }
                }

                return _result;
            }
        }

        /// <summary>
        /// Permet de definir les sites a afficher.
        /// </summary>
        public ObservableCollection<SourceSiteDataModel> Sites
        {
            get => _sites;
            set
            {
                if (_sites != value)
                {
                    _sites = value;
                    OnPropertyChanged(nameof(Sites));
                    // IsValid depends on the whole collection, so it is raised here whenever a
                    // different collection is assigned. Selection changes inside the collection
                    // are handled by OnSignal instead.
                    OnPropertyChanged(nameof(IsValid));
                }
            }
        }

        /// <summary>
        /// Permet de definir la commande de selection complete.
        /// </summary>
        public ICommand SelectAllCommand
        {
            get => _selectAllCommand;
        }

        /// <summary>
        /// Permet de definir la commande de deselection complete.
        /// </summary>
        public ICommand UnselectAllCommand
        {
            get => _unselectAllCommand;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="isImport"></param>
        public SiteImportExportPopupViewModel(bool isImport)
        {
            _importMode = isImport;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Permet de deinitialiser le ViewModel.
        /// </summary>
        protected override void OnDispose()
        {
            // Disposes each item, empties the collection and drops the reference. Once _sites is
            // null, a second call does nothing.
            if (_sites != null)
            {
                foreach (SourceSiteDataModel _site in _sites)
                {
                    _site.Dispose();
                }

                _sites.Clear();

                _sites = null;
            }
        }

        /// <summary>
        /// Permet d'initialiser les commandes.
        /// </summary>
        protected override void OnInitializeCommand()
        {
            _fileImportCommand = new Core.RelayCommand(OnFileImportCommandExecute);
            _selectAllCommand = new Core.RelayCommand(OnSelectAllCommandExecute);
            _unselectAllCommand = new Core.RelayCommand(OnUnselectAllCommandExecute);
        }

        /// <summary>
        /// Permet d'initialiser les raccourcis clavier.
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            // F1 clears every selection and F2 selects every site, alongside Escape and Enter for
            // cancel and validate.
            _keyStates = new System.Collections.Generic.List<Core.KeyState>
            {
                new Core.KeyState(System.Windows.Input.Key.Escape, CancelCommand),
                new Core.KeyState(System.Windows.Input.Key.Enter, ValidateCommand),
                new Core.KeyState(System.Windows.Input.Key.F1, _unselectAllCommand),
                new Core.KeyState(System.Windows.Input.Key.F2, _selectAllCommand)
            };
        }

        /// <summary>
        /// Demande de chargement de la vue modele.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                // In import mode nothing loads here. Sites stays null, and so IsValid stays false,
                // until a file is chosen.
                if (!_importMode)
                {
                    // Mode export
                    SetupExport();
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet de traiter un signal envoyé par le modele ou la vue
        /// </summary>
        /// <param name="id">Identifiant du signal.</param>
        /// <param name="message">Message transitant par le signal.</param>
        protected override void OnSignal(string id, object message)
        {
            try
            {
                // Only this signal id is handled, and all others are ignored. It recomputes
                // IsValid after any site's selection changes.
                if (id == "SiteSelectionChanged")
                {
                    // Changement de selection
                    OnPropertyChanged(nameof(IsValid));
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Demande d'execution de la commande Validate.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        protected override void OnValidateCommandExecute(object parameter)
        {
            try
            {
                // Exits when nothing is selected or Sites is null, because IsValid is false for a
                // null list. This guard keeps both loops below from running over a null
                // collection.
                if (!IsValid)
                {
                    return;
                }

                // Each selected site is passed to SiteAdd with its name, description, latitude and
                // longitude. No duplicate check against existing sites is done here.
                if (_importMode)
                {
                    // Mode import
                    foreach (SourceSiteDataModel _site in _sites)
                    {
                        if (_site.IsSelected)
                        {
                            // Site selectionné
                            MainViewModel.Instance.Source.Commands.SiteAdd(_site.Name, _site.Description, _site.Latitude, _site.Longitude);
                        }
                    }
                }
                else
                {
                    // Mode export       
                    SaveFileDialog _dlg = new SaveFileDialog
                    {
                        DefaultExt = "sba",
                        FileName = "BA_SitesExport_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".sba",
                        Filter = "BradaRa Site Export (*.sba)|*.sba",
                        Title = "Enregistrez le fichier d'export vers..."
                    };

                    // If the save dialog is cancelled, nothing is written and the popup stays
                    // open.
                    if (_dlg.ShowDialog() != true)
                    {
                        return;
                    }

                    // Only the selected sites are gathered and serialized.
                    List<DataSite> _datas = [];

                    // Populate list data
                    foreach (SourceSiteDataModel _site in _sites)
                    {
                        if (_site.IsSelected)
                        {
                            _datas.Add(_site.GetData());
                        }
                    }

                    // Serializes the list into a memory stream and then reads the stream back as
                    // text. The Seek back to position zero is needed; without it the reader starts
                    // at the end and ReadToEnd returns an empty string. File.WriteAllText then
                    // replaces any existing file at the chosen path.
                    DataContractJsonSerializer _serializer = new DataContractJsonSerializer(typeof(List<DataSite>));

                    using (MemoryStream stream = new MemoryStream())
                    {
                        _serializer.WriteObject(stream, _datas);
                        stream.Seek(0, SeekOrigin.Begin);

                        using (StreamReader _reader = new StreamReader(stream))
                        {
                            string _json = _reader.ReadToEnd();

                            File.WriteAllText(_dlg.FileName, _json);
                        }
                    }
                }

                // Reached only after the import or export succeeds. Any exception goes to the
                // catch below, which shows the error and leaves the popup open.
                Close(true);
            }
            catch (Exception ex)
            {
                Core.CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet d'initialiser la commande de selection du fichier d'import.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        private void OnFileImportCommandExecute(object parameter)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog()
                {
                    DefaultExt = ".sba",
                    Filter = "BradaRa Site Export (*.sba)|*.sba",
                    Title = "Sélectionnez le fichier d'import site..."
                };

                // Cancelling the dialog keeps the previous file path and site list.
                if (dlg.ShowDialog() == true)
                {
                    // Définit le fichier d'import
                    FileImport = dlg.FileName;

                    // Mode import
                    SetupImport();
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet d'initialiser la commande de selection complete.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        private void OnSelectAllCommandExecute(object parameter)
        {
            try
            {
                // Sets every listed site as selected. IsValid is not raised here; on screen it
                // changes only when OnSignal receives SiteSelectionChanged.
                foreach (SourceSiteDataModel _site in _sites)
                {
                    _site.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet d'initialiser la commande de deselection complete.
        /// </summary>
        /// <param name="parameter">Parametre.</param>
        private void OnUnselectAllCommandExecute(object parameter)
        {
            try
            {
                // Clears every site's selection in the same way, again leaving the IsValid refresh
                // to OnSignal.
                foreach (SourceSiteDataModel _site in _sites)
                {
                    _site.IsSelected = false;
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Permet d'initialiser la vue en mode export.
        /// </summary>
        private void SetupExport()
        {
            // Assigning through the setter raises Sites and IsValid while the list is still empty.
            // Items are then added straight into _sites, which bypasses the setter, so IsValid is
            // raised again at the end once the list is full.
            Sites = [];

            // Each DataSite from the source is wrapped in a new SourceSiteDataModel for display
            // and selection.
            List<DataSite> _list = MainViewModel.Instance.Source.Commands.SiteList();

            foreach (DataSite _site in _list)
            {
                _sites.Add(new SourceSiteDataModel(_site));
            }

            OnPropertyChanged(nameof(IsValid));
        }

        /// <summary>
        /// Permet d'initialiser la vue en mode import.
        /// </summary>
        private void SetupImport()
        {
            List<DataSite> _datas;

            // ReadObject throws on content that is not valid JSON for List<DataSite>. The
            // exception reaches the catch in OnFileImportCommandExecute, which shows it;
            // FileImport is already updated at that point, but Sites is unchanged.
            using (FileStream _stream = File.OpenRead(_fileImport))
            {
                DataContractJsonSerializer _deserializer = new DataContractJsonSerializer(typeof(List<DataSite>));

                _datas = (List<DataSite>)_deserializer.ReadObject(_stream);
            }

            // A null result or zero entries shows a message and sets Sites to null. This clears
            // any earlier list, so IsValid goes back to false.
            if (_datas == null || _datas.Count < 1)
            {
                CoreMVVM.ShowInformation("Il semblerais que ce fichier ne soit pas un fichier d'export valide, ou ne contient aucun site.");

                Sites = null;

                return;
            }

            // The models are built in a plain list first and then wrapped in one new collection.
            // The Sites setter therefore raises its notifications once instead of once per item.
            List<SourceSiteDataModel> _items = [];

            foreach (DataSite _site in _datas)
            {
                _items.Add(new SourceSiteDataModel(_site));
            }

            Sites = new ObservableCollection<SourceSiteDataModel>(_items);
        }

        #endregion
    }

    #endregion
}
