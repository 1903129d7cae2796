/*
 * Builds the GAG sky map page when the view loads. Each subdirectory of the maps folder becomes a
 * category; the categories are sorted, and any maps at the folder's root form a "Cartes globales"
 * category placed first. The image command opens a viewer over the maps of every category,
 * starting from the one chosen, and the print command hands the work to the item itself. Maps and
 * categories are disposed with the page.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
    /// <summary>
    /// ViewModel de la page des cartes du ciel GAG.
    /// </summary>
    public sealed class MapsGAGViewModel : BaseViewModel
    {
        #region Fields

        private List<MapGagCategoryDataModel> _categories;
        private RelayCommand _backCommand;
        private RelayCommand<MapGagItemDataModel> _imageCommand;
        private RelayCommand<MapGagItemDataModel> _printCommand;

        #endregion

        #region Properties

        public ICommand BackCommand => _backCommand;

        public List<MapGagCategoryDataModel> Categories
        {
            get => _categories;
            private set
            {
                if (_categories != value)
                {
                    _categories = value;
                    OnPropertyChanged(nameof(Categories));
                }
            }
        }

        public ICommand ImageCommand => _imageCommand;

        public ICommand PrintCommand => _printCommand;

        #endregion

        #region Methods

        /// <summary>
        /// Each map is disposed before the category that holds it.
        /// </summary>
        protected override void OnDispose()
        {
            if (_categories != null)
            {
                foreach (MapGagCategoryDataModel category in _categories)
                {
                    foreach (MapGagItemDataModel item in category.Items)
                    {
                        item.Dispose();
                    }
                    category.Dispose();
                }
                _categories.Clear();
                _categories = null;
            }
        }

        protected override void OnInitializeCommand()
        {
            _backCommand = new RelayCommand(OnBackCommandExecute);
            _imageCommand = new RelayCommand<MapGagItemDataModel>(OnImageCommandExecute);
            _printCommand = new RelayCommand<MapGagItemDataModel>(OnPrintCommandExecute);
        }

        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(Key.Escape, _backCommand));
        }

        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                // Ended in the finally block, even on the early return when the maps are missing.
                MainViewModel.Instance.LoadingStart();

                // Un répertoire par magnitude maximale, les cartes globales à la racine
                string path = Path.Combine(MasterViewModel.RootPath, "Datas", Constants.MEDIAS_DIR_MAPS);
                // When the folder is missing, only the message is shown and Categories keeps its
                // previous value.
                if (!Directory.Exists(path))
                {
                    CoreMVVM.ShowInformation("Les cartes GAG ne sont pas installées.");
                    return;
                }

                List<MapGagCategoryDataModel> categories = new List<MapGagCategoryDataModel>();
                foreach (string directory in Directory.GetDirectories(path))
                {
                    categories.Add(new MapGagCategoryDataModel(directory));
                }
                // The categories are sorted before the global one is inserted, so the global
                // category stays first whatever the sort order.
                categories.Sort();

                MapGagCategoryDataModel global = new MapGagCategoryDataModel(path, "Cartes globales");
                // When the root holds no maps, the category is disposed and not shown. For
                // example, an install with only subfolders shows only those categories.
                if (global.Items.Count > 0)
                {
                    categories.Insert(0, global);
                }
                else
                {
                    global.Dispose();
                }

                Categories = categories;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
            finally
            {
                MainViewModel.Instance.LoadingEnd();
            }
        }

        private void OnBackCommandExecute(object parameter)
        {
            try
            {
                MainViewModel.Instance.Content = new HomeViewModel();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void OnImageCommandExecute(MapGagItemDataModel parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                // Flattening every category lets the viewer move from the chosen map into the
                // other categories.
                List<IImageViewer> items = _categories.SelectMany(p => p.Items).Cast<IImageViewer>().ToList();
                MainViewModel.Instance.PopupOpen<ImageViewerPopupViewModel>(null, new ImageViewerDataModel(items, parameter));
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void OnPrintCommandExecute(MapGagItemDataModel parameter)
        {
            // A null parameter is ignored.
            parameter?.Print();
        }

        #endregion
    }
}
