using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.ViewModels.Popups
{
    /// <summary>
    /// Représente le modèle de vue pour la popup de configuration d'une nuit pour la copie Siril.
    /// </summary>
    public sealed class SirilSettingPopupViewModel : PopupViewModel
    {
        #region Champs privés...
        private bool _lights;                               //Si true, les lights sont sélectionnés à la copie.
        private bool _biases;                               //Si true, les biases sont sélectionnés à la copie.
        private bool _darks;                                //Si true, les darks sont sélectionnés à la copie.
        private bool _flats;                                //Si true, les flats sont sélectionnés à la copie.
        private bool _mosaics;                              //Si true, les mosaiques sont sélectionnés à la copie.
        private bool _clearSiril;                           //Si true, vide le répertoire SIRIL avant copie.
        private bool _startSiril;                           //Si true, on lance Siril à la fin des opérations de copie.
        private bool _lightNoFilter;                        //Si true, les lights avec aucun filtre sont sélectionnés à la copie.
        private NightShotDataModel _data;                   //La nuit en cours de traitement.
        private CatalogTargetDataModel _definition;         //La définition catalogue de l'objet.
        private RelayCommand _selectAllCommand;             //Commande permettant de sélectionner tout.
        private RelayCommand _selectInvertCommand;          //Commande permettant d'inverser la sélection.
        private RelayCommand _unselectAllCommand;           //Commande permettant de déselectionner tout.
        #endregion

        #region Propriétés d'interfaces...
        /// <summary>
        /// Obtient ou définie si true, les biases sont sélectionnés à la copie.
        /// </summary>
        public bool Biases
        {
            get { return _biases; }
            set
            {
                if (_biases != value)
                {
                    _biases = value;
                    // IsValid depends on this flag, so its change is announced too. ClearSiril and
                    // StartSiril do not affect IsValid and do not raise it.
                    OnPropertyChanged("Biases");
                    OnPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Obtient ou définie si true, on vide le répertoire Siril avant copie.
        /// </summary>
        public bool ClearSiril
        {
            get { return _clearSiril; }
            set
            {
                if (_clearSiril != value)
                {
                    _clearSiril = value;
                    OnPropertyChanged("ClearSiril");
                }
            }
        }

        /// <summary>
        /// Obtient ou définie si true, les darks sont sélectionnés à la copie.
        /// </summary>
        public bool Darks
        {
            get { return _darks; }
            set
            {
                if (_darks != value)
                {
                    _darks = value;
                    OnPropertyChanged("Darks");
                    OnPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Obtient la définition catalogue de l'objet.
        /// </summary>
        public CatalogTargetDataModel Definition
        { get { return _definition; } }

        /// <summary>
        /// Obtient ou définie si true, les flats sont sélectionnés à la copie.
        /// </summary>
        public bool Flats
        {
            get { return _flats; }
            set
            {
                if (_flats != value)
                {
                    _flats = value;
                    OnPropertyChanged("Flats");
                    OnPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Obtient si il y a des filtres pour les lights.
        /// </summary>
        public bool HaveFilters
        { get { return _data.Filters.Count > 0; } }

        /// <summary>
        /// Obtient si le mode est valide pour continuer.
        /// </summary>
        public bool IsValid
        {
            get
            {                
                // Mosaic checkboxes count only while Mosaics is true. With Mosaics false, a
                // checked mosaic alone does not make the popup valid.
                bool haveSelected = _biases || _darks || _flats || _lights;
                if (_mosaics)
                {
                    foreach(AstroDirectoryDataModel mosaic in _data.Mosaics)
                    {
                        haveSelected |= mosaic.IsSelected;
                    }
                }

                // Filter rule applies whatever categories are chosen. For example, with only
                // Biases checked, LightNoFilter false and every filter unchecked, IsValid is
                // false.
                bool filtersOk = _lightNoFilter;
                foreach(AstroFilterDataModel filter in _data.Filters)
                {
                    filtersOk |= filter.IsSelected;
                }

                // Valid requires at least one source category and at least one light filter choice
                // (a filter or the no-filter option).
                return haveSelected && filtersOk;
            }
        }

        /// <summary>
        /// Obtient ou définie si true, les lights avec aucun filtre sont sélectionnés à la copie.
        /// </summary>
        public bool LightNoFilter
        {
            get { return _lightNoFilter; }
            set
            {
                if (_lightNoFilter != value)
                {
                    _lightNoFilter = value;
                    OnPropertyChanged("LightNoFilter");
                    OnPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Obtient ou définie si true, les lights sont sélectionnés à la copie.
        /// </summary>
        public bool Lights
        {
            get { return _lights; }
            set
            {
                if (_lights != value)
                {
                    _lights = value;
                    OnPropertyChanged("Lights");
                    OnPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Obtient ou définie si true, les mosaics sont sélectionnés à la copie.
        /// </summary>
        public bool Mosaics
        {
            get { return _mosaics; }
            set
            {
                if (_mosaics != value)
                {
                    _mosaics = value;
                    OnPropertyChanged("Mosaics");
                    OnPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Obtient la nuit en cours de traitement.
        /// </summary>
        public NightShotDataModel Night
        { get { return _data; } }

        /// <summary>
        /// Obtient la commande permettant de sélectionner tout.
        /// </summary>
        public ICommand SelectAllCommand
        { get { return _selectAllCommand; } }

        /// <summary>
        /// Obtient la commande permettant d'inverser la sélection.
        /// </summary>
        public ICommand SelectInvertCommand
        { get { return _selectInvertCommand; } }

        /// <summary>
        /// Obtient ou définie si true, on lance Siril à la fin des opérations de copie.
        /// </summary>
        public bool StartSiril
        {
            get { return _startSiril; }
            set
            {
                if (_startSiril != value)
                {
                    _startSiril = value;
                    OnPropertyChanged("StartSiril");
                }
            }
        }

        /// <summary>
        /// Obtient la commande permettant de déselectionner tout.
        /// </summary>
        public ICommand UnselectAllCommand
        { get { return _unselectAllCommand; } }
        #endregion

        #region Constructeur...
        /// <summary>
        /// Constructeur de la classe <see cref="SirilSettingPopupViewModel"/>.
        /// </summary>
        /// <param name="data">Les données à traiter.</param>
        /// <param name="definition">Définition catalogue de l'objet.</param>
        public SirilSettingPopupViewModel(NightShotDataModel data, CatalogTargetDataModel definition)
        {
            // Works on a NightShotDataModel built from the caller's data, then replaces its file
            // and mosaic lists with the ones returned by GetLightWithIgnore and
            // GetMosaicWithIgnore.
            _data = new NightShotDataModel(data.GetData(), data.Date);
            _data.Files = data.GetLightWithIgnore();
            _data.Mosaics = data.GetMosaicWithIgnore();

            _definition = definition;
            // A category starts checked only if the night holds files of that kind, e.g. FileDarks
            // 0 leaves Darks unchecked.
            _biases = _data.FileBiases > 0;
            _darks = _data.FileDarks > 0;
            _flats = _data.FileFlats > 0;
            _lights = _data.Files.Count > 0;
            _mosaics = _data.Mosaics.Count > 0;
            // The no-filter lights option starts checked, so IsValid does not depend on the filter
            // list at opening.
            _lightNoFilter = true;

            // Initial values come from the global settings. This popup never writes its choices
            // back to them.
            _clearSiril = MainViewModel.Instance.Settings.ClearSiril;
            _startSiril = MainViewModel.Instance.Settings.SirilStart;

            // Every filter starts selected and is subscribed so that toggling it refreshes
            // IsValid. OnDispose detaches the same handlers.
            foreach (AstroFilterDataModel filter in _data.Filters)
            {
                filter.IsSelected = true;
                filter.PropertyChanged += OnFilterPropertyChanged;
            }

            // Mosaics may be null here. Every mosaic starts selected and is subscribed like the
            // filters.
            if (_data.Mosaics != null && _data.Mosaics.Count > 0)
            {
                foreach (AstroDirectoryDataModel mosaic in _data.Mosaics)
                {
                    mosaic.IsSelected = true;
                    mosaic.PropertyChanged += OnMosaicPropertyChanged;
                }
            }
        }
        #endregion

        #region Redéfinitions...
        /// <summary>
        /// Mirrors the subscriptions made in the constructor so the filter and mosaic models stop
        /// calling into this popup after it is disposed.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (AstroFilterDataModel filter in _data.Filters)
                filter.PropertyChanged -= OnFilterPropertyChanged;

            if (_data.Mosaics != null && _data.Mosaics.Count > 0)
            {
                foreach (AstroDirectoryDataModel mosaic in _data.Mosaics)
                    mosaic.PropertyChanged -= OnMosaicPropertyChanged;
            }
        }

        protected override void OnInitializeCommand()
        {
            _selectAllCommand = new RelayCommand(OnSelectAllCommandExecute);
            _selectInvertCommand = new RelayCommand(OnSelectInvertCommandExecute);
            _unselectAllCommand = new RelayCommand(OnUnselectAllCommandExecute);
        }

        /// <summary>
        /// Escape is bound to the cancel command.
        /// </summary>
        protected override void OnInitializeKeyStates()
        {
            _keyStates = new System.Collections.Generic.List<KeyState>();
            _keyStates.Add(new KeyState(Key.Escape, CancelCommand));            
        }

        /// <summary>
        /// async void. Exceptions after the await are still caught by the local catch and shown.
        /// </summary>
        protected override async void OnValidateCommandExecute(object parameter)
        {
            try
            {
                 //Popup de confirmation.
                if (ClearSiril)
                {
                    // Only asked when ClearSiril is checked. Any answer other than Yes leaves the
                    // popup open without starting the copy.
                    MessageBoxResult popupResult = await CoreMVVM.ShowQuestion("Vous avez coché l'option pour vider le répertoire Siril avant copie.\r\nEtes vous sûr de vouloir copier les données avec cette option ?", false);
                    if (popupResult != MessageBoxResult.Yes)
                        return;
                }

                //On ouvre le suivi de copie Siril.
                MainViewModel.Instance.PopupOpen<SirilPopupViewModel>(_data, new bool[] { _lights, _mosaics, _biases, _darks, _flats }, _lightNoFilter, _clearSiril, _startSiril);

                //On ferme la popup.
                Close(true);
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex); }
        }
        #endregion

        #region Méthodes privées
        /// <summary>
        /// Evènement lorsque la coche à changée sur un filtre light.
        /// </summary>
        /// <param name="sender">L'originateur de l'évènement.</param>
        /// <param name="e">Les paramètres attachés à l'évènement.</param>
        private void OnFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes affect IsValid. Other property changes on a filter are
            // ignored.
            if (e.PropertyName == "IsSelected")
                OnPropertyChanged("IsValid");
        }

        /// <summary>
        /// Evènement lorsque la coche à changée sur une mosaique.
        /// </summary>
        /// <param name="sender">L'originateur de l'évènement.</param>
        /// <param name="e">Les paramètres attachés à l'évènement.</param>
        private void OnMosaicPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same rule as for filters. Only IsSelected matters.
            if (e.PropertyName == "IsSelected")
                OnPropertyChanged("IsValid");
        }

        /// <summary>
        /// Commande pour sélectionner tout.
        /// </summary>
        /// <param name="parameter">Le paramètre de la commande.</param>
        private void OnSelectAllCommandExecute(object parameter)
        {
            try
            {
                // Select all checks a category only when the night has files of that kind. A
                // category with zero files stays unchecked.
                Lights = _data.FileLights > 0;
                Mosaics = _data.FileMosaics > 0;
                Biases = _data.FileBiases > 0;
                Darks = _data.FileDarks > 0;
                Flats = _data.FileFlats > 0;

                //Gestion des mosaics.
                if (_data.Mosaics != null)
                {
                    // Every mosaic folder is checked, whatever the Mosaics flag ends up being.
                    foreach (AstroDirectoryDataModel mosaic in _data.Mosaics)
                    {
                        mosaic.IsSelected = true;
                    }
                }
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex); }
        }

        /// <summary>
        /// Commande pour inverser la sélection.
        /// </summary>
        /// <param name="parameter">Le paramètre de la commande.</param>
        private void OnSelectInvertCommandExecute(object parameter)
        {
            try
            {
                // Inversion never checks an empty category, e.g. Flats false with FileFlats 0
                // stays false.
                Lights = !_lights && _data.FileLights > 0;
                Mosaics = !_mosaics && _data.FileMosaics > 0;
                Biases = !_biases && _data.FileBiases > 0;
                Darks = !_darks && _data.FileDarks > 0;
                Flats = !_flats && _data.FileFlats > 0;

                //Gestion des mosaics.
                if (_data.Mosaics != null)
                {
                    foreach (AstroDirectoryDataModel mosaic in _data.Mosaics)
                    {
                        // Each mosaic is flipped individually. Filter selection and LightNoFilter
                        // are left as they are.
                        mosaic.IsSelected = !mosaic.IsSelected;
                    }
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
                // Filters and LightNoFilter are not reset, so after this IsValid is false only
                // because no category remains checked.
                Lights = false;
                Mosaics = false;
                Biases = false;
                Darks = false;
                Flats = false;

                //Gestion des mosaics.
                if (_data.Mosaics != null)
                {
                    foreach (AstroDirectoryDataModel mosaic in _data.Mosaics)
                    {
                        mosaic.IsSelected = false;
                    }
                }
            }
            catch (Exception ex) { CoreMVVM.ShowError(ex); }
        }
        #endregion
    }
}
