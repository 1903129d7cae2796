/*
 * Models a catalog folder as a node in a file manager tree, wrapping a DataRefCatalog together
 * with a disk path and a parent node. Children are loaded lazily. The constructor seeds Childs
 * with one null entry. Setting IsExpanded to true calls LoadChilds, which lists the subdirectories
 * of Path, looks up each folder name as a referential target, and replaces Childs with one target
 * node per folder. The _expandLoaded flag keeps that load from running twice, and OnDispose tears
 * the node down by disposing its non-null children and dropping the parent link.
 */
using BradaRa.Common.ReferentialData;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace BradaRa.Client.DataModels.FileManager
{
    /// <summary>
    /// Répertoire de catalogue dans le FileManager
    /// </summary>
    public sealed class FileManagerCatalogDataModel : BaseDataModel<DataRefCatalog>, IFileManagerDirectory
    {
        #region Fields

        private Uri _icon;
        private bool _isExpanded;
        private bool _expandLoaded;
        /// <summary>
        /// Filesystem directory whose subdirectories become the child nodes; LoadChilds reads it,
        /// and Name comes from the catalog data instead.
        /// </summary>
        private string _path;
        private IFileManagerDirectory _parent;
        /// <summary>
        /// Holds the single null seed until the first successful load, then the loaded target
        /// nodes.
        /// </summary>
        private ObservableCollection<IFileManagerDirectory> _childs;

        #endregion // Fields

        #region Accessors

        /// <summary>
        /// Retourne ou défini la liste des enfants
        /// </summary>
        public ObservableCollection<IFileManagerDirectory> Childs
        {
            get { return _childs; }
            private set
            {
                if(_childs != value)
                {
                    _childs = value;
                    OnPropertyChanged("Childs");
                }
            }
        }

        /// <summary>
        /// Retourne l'icone d'affichage
        /// </summary>
        public Uri Icon
        {
            get { return _icon; }
        }

        /// <summary>
        /// Retourne ou défini l'état de l'expand
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                    // Only a false-to-true change reaches this point, and collapsing does not
                    // unload anything; once loaded, re-expanding returns early inside LoadChilds.
                    if (_isExpanded)
                        LoadChilds();
                }
            }
        }

        /// <summary>
        /// Retourne ou défini l'état du chargement de l'expand
        /// </summary>
        public bool IsExpandedLoaded
        {
            get { return _expandLoaded; }
        }

        /// <summary>
        /// Retourne le nom du répertoire
        /// </summary>
        public string Name
        {
            get { return _data.Name; }
        }

        /// <summary>
        /// Retourne le parent
        /// </summary>
        public IFileManagerDirectory Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Retourne le chemin associé
        /// </summary>
        public string Path
        {
            get { return _path; }
        }

        #endregion // Accessors

        #region Constructor\Destructor

        /// <summary>
        /// Constructeur
        /// </summary>
        public FileManagerCatalogDataModel(DataRefCatalog data, string path, IFileManagerDirectory parent) : base(data)
        {
            _path = path;
            _parent = parent;
            // The lone null entry makes the collection non-empty before any load; LoadChilds
            // replaces the whole collection rather than removing it, and OnDispose skips null
            // entries for this reason.
            _childs = new ObservableCollection<IFileManagerDirectory>() { null };
            _icon = new Uri("pack://application:,,,/Assets/Icons/IconGalaxyGreen.png", UriKind.RelativeOrAbsolute);
        }

        #endregion // Constructor\Destructor

        #region Methods

        /// <summary>
        /// Retourne la liste de fichiers associés¨
        /// </summary>
        /// <returns>Liste des fichiers</returns>
        public List<FileManagerFileDataModel> GetFiles()
        {
            return null;
        }

        /// <summary>
        /// Chargement des enfants
        /// </summary>
        public void LoadChilds()
        {
            try
            {
                // The flag is only set after a complete load, so a load that threw is attempted
                // again on the next expand.
                if (_expandLoaded)
                    return;
                string[] targets = Directory.GetDirectories(_path);
                List<IFileManagerDirectory> childs = new List<IFileManagerDirectory>();
                foreach (string target in targets)
                {
                    // Keeps the text after the last backslash as the folder name, e.g. a
                    // subdirectory ending in "\M31" gives "M31".
                    string name = target.Substring(target.LastIndexOf('\\') + 1);
                    DataRefTarget dataTarget = MainViewModel.Instance.Source.Commands.ReferentialTargetDetail(name);
                    childs.Add(new FileManagerTargetDataModel(dataTarget, target, this));
                }
                // Assigning through the setter raises the Childs change notification once for the
                // whole new list.
                Childs = new ObservableCollection<IFileManagerDirectory>(childs);
                _expandLoaded = true;
            }
            catch(Exception ex)
            {
                // The flag stays false and Childs keeps its previous content.
                CoreMVVM.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Libération des ressources
        /// </summary>
        protected override void OnDispose()
        {
            _parent = null;
            if (_childs != null)
            {
                // Children that were never loaded are only the null seed, which is skipped.
                foreach (IFileManagerDirectory child in _childs)
                {
                    if (child != null)
                        child.Dispose();
                }
                _childs.Clear();
                _childs = null;
            }
        }

        #endregion // Methods
    }
}
