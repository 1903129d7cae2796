using BradaRa.Client.Models;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BradaRa.Client.DataModels.Imports
{
    /// <summary>
    /// Data model pour radio liste des catégories
    /// </summary>
    public sealed class ImportCategoryDataModel : BaseDataModel, IImport
    {
        #region Fields

        private bool _showCounter;
        private bool _isContentPose;
        private FileCategories _category;
        private ObservableCollection<IImport> _items;
        private ObservableCollection<ImportFileDataModel> _files;

        #endregion // Fields

        #region Accessors

        /// <summary>
        /// Retourne ou défini la catégorie
        /// </summary>
        public FileCategories Category
        {
            get { return _category; }
        }

        /// <summary>
        /// Retourne ou défini la liste des éléments
        /// </summary>
        public ObservableCollection<ImportFileDataModel> Files
        {
            get { return _files; }
            private set
            {
                if (_files != value)
                {
                    _files = value;
                    OnPropertyChanged("Files");
                }
            }
        }

        /// <summary>
        /// Retourne un booléen indiquant si l'on doit utiliser le tri par pose
        /// </summary>
        public bool IsContentPose
        {
            get { return _isContentPose; }
        }

        /// <summary>
        /// Retourne ou défini la liste des éléments
        /// </summary>
        public ObservableCollection<IImport> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Retourne vrai s'il faut afficher le nombre de fichiers
        /// </summary>
        public bool ShowCounter
        {
            // Counts only the files held directly. Files inside pose or target items do not make
            // the counter visible.
            get { return _showCounter && _files.Count > 0; }
        }

        /// <summary>
        /// Retourne le type de source
        /// </summary>
        public SourceTypes SourceType
        {
            get
            {
                // Stacked and Result categories fall through to Unknow.
                if (_category == FileCategories.Bias || _category == FileCategories.GlobalBias)
                    return SourceTypes.Bias;
                if (_category == FileCategories.Dark || _category == FileCategories.GlobalDark)
                    return SourceTypes.Dark;
                if (_category == FileCategories.Flat)
                    return SourceTypes.Flat;
                if (_category == FileCategories.Light || _category == FileCategories.Mosaic)
                    return SourceTypes.Light;
                if (_category == FileCategories.Video)
                    return SourceTypes.Video;
                return SourceTypes.Unknow;
            }
        }

        /// <summary>
        /// Retourne ou défini le nombre de fichiers total
        /// </summary>
        public int TotalFiles
        {
            get { return GetTotalFiles(); }
        }

        #endregion // Accessors

        #region Constructor\Destructor

        /// <summary>
        /// Constructeur
        /// </summary>
        public ImportCategoryDataModel(FileCategories category, bool isContentPose)
        {
            _category = category;
            _isContentPose = isContentPose;
            _files = new ObservableCollection<ImportFileDataModel>();
            _items = new ObservableCollection<IImport>();
            // Only these categories hold files directly (see ImportSourceDataModel.Add), so only
            // they show a counter.
            _showCounter = category == FileCategories.Bias || category == FileCategories.Flat || category == FileCategories.GlobalBias;
        }

        #endregion // Constructor\Destructor

        #region Methods

        /// <summary>
        /// Test l'existance d'un fichier
        /// </summary>
        /// <param name="filename">Fichier à tester</param>
        /// <returns>Retourne un booléen</returns>
        public bool ExistFile(string filename)
        {
            // Every child is visited, with no early exit. Returns true if any descendant holds the
            // file.
            bool exist = false;
            foreach(IImport item in _items)
            {
                exist |= item.ExistFile(filename);
            }
            foreach(ImportFileDataModel file in _files)
            {
                exist |= file.ExistFile(filename);
            }
            return exist;
        }

        /// <summary>
        /// Retourne le nombre de fichiers total
        /// </summary>
        /// <returns>Nombre de fichiers</returns>
        public int GetTotalFiles()
        {
            int total = 0;
            for(int i = 0; i < _items.Count; i++)
                total += _items[i].GetTotalFiles();
            for (int i = 0; i < _files.Count; i++)
                total += _files[i].GetTotalFiles();
            return total;
        }

        /// <summary>
        /// Rafraichit la liste des enfants
        /// </summary>
        public void Refresh()
        {
            // Filtrage des poses
            if (_isContentPose)
            {
                // Precondition: when _isContentPose is true, every item must be an
                // ImportPoseDataModel, or the cast throws. Files whose Pose no longer matches
                // their group's Pose are moved to the group with that pose.
                for (int sourceIndex = 0; sourceIndex < _items.Count; sourceIndex++)
                {
                    ImportPoseDataModel source = (ImportPoseDataModel)_items[sourceIndex];
                    for (int fileIndex = 0; fileIndex < source.Files.Count; fileIndex++)
                    {
                        if (source.Files[fileIndex].Pose != source.Pose)
                        {
                            // Only searched for files whose pose differs from the source, so the
                            // source group itself never matches.
                            ImportPoseDataModel dest = _items.Where(p => ((ImportPoseDataModel)p).Pose == source.Files[fileIndex].Pose).Select(p => (ImportPoseDataModel)p).FirstOrDefault();
                            if (dest == null)
                            {
                                // A created group inherits IsDark from the source but is never
                                // global. It is appended to _items, so the outer loop visits it
                                // too; all its files already match, so nothing moves again.
                                dest = new ImportPoseDataModel(source.Files[fileIndex].Pose, source.IsDark, false);
                                _items.Add(dest);
                            }
                            dest.Files.Add(source.Files[fileIndex]);
                            // The decrement keeps fileIndex on the file that slid into the removed
                            // slot.
                            source.Files.RemoveAt(fileIndex--);
                        }
                    }
                }
            }

            // Mise à jour des poses
            for (int childIndex = 0; childIndex < _items.Count; childIndex++)
            {
                // Each child is refreshed before its count is checked, so groups emptied by
                // regrouping are removed. The decrement avoids skipping the next item.
                _items[childIndex].Refresh();
                if (_items[childIndex].TotalFiles < 1)
                {
                    _items.RemoveAt(childIndex--);
                }
            }
            // Raised after the structure changes, so bindings reread the counter and the total.
            OnPropertyChanged("ShowCounter");
            OnPropertyChanged("TotalFiles");
        }

        /// <summary>
        /// Libération des ressources
        /// </summary>
        protected override void OnDispose()
        {
            if (_items != null)
            {
                foreach (var item in _items)
                {
                    item.Dispose();
                }
                _items.Clear();
                _items = null;
            }
            if(_files != null)
            {
                foreach (var item in _files)
                {
                    item.Dispose();
                }
                _files.Clear();
                _files = null;
            }
        }

        #endregion // Methods
    }

    /// <summary>
    /// DataModel pour un fichier source
    /// </summary>
    public sealed class ImportFileDataModel : BaseDataModel<AstroFile>, IImport
    {
        #region Fields

        private bool _isSelected;
        private MediaType _mediaType;

        #endregion // Fields

        #region Accessors

        /// <summary>
        /// Retourne ou défini le binning
        /// </summary>
        public string Binning
        {
            get { return _data.Binning; }
            set
            {
                if (_data.Binning != value)
                {
                    _data.Binning = value;
                    OnPropertyChanged("Binning");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini la date
        /// </summary>
        public DateTime? Date
        {
            get { return _data.Date; }
            set
            {
                if (_data.Date != value)
                {
                    _data.Date = value;
                    OnPropertyChanged("Date");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini la durée
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                if (_data.Pose == null)
                    return null;
                // Pose is read as milliseconds: a Pose of 30000 gives a 30 s duration. A null Pose
                // gives a null Duration.
                return TimeSpan.FromMilliseconds((double)_data.Pose.Value);
            }
        }

        /// <summary>
        /// Retourne le fichier
        /// </summary>
        public string FileDirectory
        {
            get { return _data.FileDirectory; }
        }

        /// <summary>
        /// Retourne le nom du fichier
        /// </summary>
        public string Filename
        {
            get { return _data.Filename; }
        }

        /// <summary>
        /// Retourne ou défini le filter
        /// </summary>
        public string Filter
        {
            get { return _data.Filter; }
            set
            {
                if (_data.Filter != value)
                {
                    _data.Filter = value;
                    OnPropertyChanged("Filter");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini le gain
        /// </summary>
        public long? Gain
        {
            get { return _data.Gain; }
            set
            {
                if (_data.Gain != value)
                {
                    _data.Gain = value;
                    OnPropertyChanged("Gain");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini la sensibilité
        /// </summary>
        public long? ISO
        {
            get { return _data.ISO; }
            set
            {
                if (_data.ISO != value)
                {
                    _data.ISO = value;
                    OnPropertyChanged("ISO");
                }
            }
        }

        /// <summary>
        /// Retourne vrai si format vidéo
        /// </summary>
        public bool IsDuration
        {
            get { return _mediaType == MediaType.Video; }
        }

        /// <summary>
        /// Retourne ou défini si l'élément est sélectionné
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Retourne vrai si l'image est stacké
        /// </summary>
        public bool IsStacked
        {
            get { return _data.IsStacked; }
        }

        /// <summary>
        /// Retourne vrai si valide
        /// </summary>
        public bool IsValid
        {
            // False only when SourceType is Unknow.
            get { return SourceType != SourceTypes.Unknow; }
        }

        /// <summary>
        /// Retourne le type du fichier
        /// </summary>
        public MediaType MediaType
        {
            get { return _mediaType; }
        }

        /// <summary>
        /// Retourne le nom du fichier
        /// </summary>
        public string Name
        {
            get { return _data.Name; }
        }

        /// <summary>
        /// Retourne le nom du fichier sans extension
        /// </summary>
        public string NameWithoutExtension
        {
            get { return _data.NameWithoutExtension; }
        }

        /// <summary>
        /// Retourne ou défini le pose
        /// </summary>
        public long? Pose
        {
            get { return _data.Pose; }
            set
            {
                if (_data.Pose != value)
                {
                    _data.Pose = value;
                    OnPropertyChanged("Pose");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini le type source de l'image
        /// </summary>
        public SourceTypes SourceType
        {
            get { return _data.SourceType; }
            set
            {
                if (_data.SourceType != value)
                {
                    _data.SourceType = value;
                    OnPropertyChanged("SourceType");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini l'étirage'
        /// </summary>
        public long? Stack
        {
            get { return _data.Stack; }
            set
            {
                if (_data.Stack != value)
                {
                    _data.Stack = value;
                    OnPropertyChanged("Stack");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini La cible
        /// </summary>
        public string Target
        {
            get { return _data.Target; }
            set
            {
                if (_data.Target != value)
                {
                    _data.Target = value;
                    OnPropertyChanged("Target");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini la température
        /// </summary>
        public long? Temperature
        {
            get { return _data.Temperature; }
            set
            {
                if (_data.Temperature != value)
                {
                    _data.Temperature = value;
                    OnPropertyChanged("Temperature");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini le nombre de fichiers total
        /// </summary>
        public int TotalFiles
        {
            // A file is a leaf and always counts as one. GetTotalFiles agrees.
            get { return 1; }
        }

        #endregion // Accessors

        #region Constructor\Destructor

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="data">Données</param>
        public ImportFileDataModel(AstroFile data) : base(data)
        {
            _isSelected = false;
            // The media type is computed once, from the file name. Data.Filename must not be null.
            _mediaType = data.Filename.GetMediaType();
        }

        #endregion // Constructor\Destructor

        #region Methods

        /// <summary>
        /// Test l'existance d'un fichier
        /// </summary>
        /// <param name="filename">Fichier à tester</param>
        /// <returns>Retourne un booléen</returns>
        public bool ExistFile(string filename)
        {
            // Case-insensitive comparison of the full file name. A null filename throws.
            return _data.Filename.ToLower() == filename.ToLower();
        }

        /// <summary>
        /// Retourne le nombre de fichiers total
        /// </summary>
        /// <returns>Nombre de fichiers</returns>
        public int GetTotalFiles()
        {
            return 1;
        }

        /// <summary>
        /// Rafraichit la liste des enfants
        /// </summary>
        public void Refresh()
        {
        }

        #endregion // Methods
    }

    /// <summary>
    /// Data model pour radio liste des mosaik
    /// </summary>
    public sealed class ImportMosaicDataModel : BaseDataModel, IImport
    {
        #region Fields

        private long _mosaicX;
        private long _mosaicY;
        private ObservableCollection<ImportPoseDataModel> _poses;

        #endregion // Fields

        #region Accessors

        /// <summary>
        /// Retourne ou défini la liste des éléments
        /// </summary>
        public ObservableCollection<ImportPoseDataModel> Poses
        {
            get { return _poses; }
            set
            {
                if (_poses != value)
                {
                    _poses = value;
                    OnPropertyChanged("Poses");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini la position X
        /// </summary>
        public long MosaicX
        {
            get { return _mosaicX; }
            set
            {
                if (_mosaicX != value)
                {
                    _mosaicX = value;
                    OnPropertyChanged("MosaicX");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini la position Y
        /// </summary>
        public long MosaicY
        {
            get { return _mosaicY; }
            set
            {
                if (_mosaicY != value)
                {
                    _mosaicY = value;
                    OnPropertyChanged("MosaicY");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini le nombre de fichiers total
        /// </summary>
        public int TotalFiles
        {
            get { return GetTotalFiles(); }
        }

        #endregion // Accessors

        #region Constructor\Destructor

        /// <summary>
        /// Constructeur
        /// </summary>
        public ImportMosaicDataModel(long mosaicX, long mosaicY)
        {
            _mosaicX = mosaicX;
            _mosaicY = mosaicY;
            _poses = new ObservableCollection<ImportPoseDataModel>();
        }

        #endregion // Constructor\Destructor

        #region Methods

        /// <summary>
        /// Test l'existance d'un fichier
        /// </summary>
        /// <param name="filename">Fichier à tester</param>
        /// <returns>Retourne un booléen</returns>
        public bool ExistFile(string filename)
        {
            bool exist = false;
            foreach (ImportPoseDataModel pose in _poses)
            {
                exist |= pose.ExistFile(filename);
            }
            return exist;
        }

        /// <summary>
        /// Retourne le nombre de fichiers total
        /// </summary>
        /// <returns>Nombre de fichiers</returns>
        public int GetTotalFiles()
        {
            int total = 0;
            for (int i = 0; i < _poses.Count; i++)
                total += _poses[i].GetTotalFiles();
            return total;
        }

        /// <summary>
        /// Rafraichit la liste des enfants
        /// </summary>
        public void Refresh()
        {
            // Same regrouping as ImportCategoryDataModel.Refresh, on Poses. A created pose keeps
            // IsDark and is never global. Appending it lets the outer loop visit it later with
            // nothing to move.
            for(int i = 0; i < _poses.Count; i++)
            {
                // Filtrage des poses
                for (int j = 0; j < _poses[i].Files.Count; j++)
                {
                    if (_poses[i].Files[j].Pose != _poses[i].Pose)
                    {
                        // The lambda reads i and j, but FirstOrDefault runs it at once, before
                        // either index changes.
                        ImportPoseDataModel dest = _poses.Where(p => p.Pose == _poses[i].Files[j].Pose).FirstOrDefault();
                        if (dest == null)
                        {
                            dest = new ImportPoseDataModel(_poses[i].Files[j].Pose, _poses[i].IsDark, false);
                            _poses.Add(dest);
                        }
                        dest.Files.Add(_poses[i].Files[j]);
                        // The decrement keeps j on the file that took the removed slot.
                        _poses[i].Files.RemoveAt(j--);
                    }
                }
            }

            // Mise à jour des poses
            for (int i = 0; i < _poses.Count; i++)
            {
                // Empty poses are removed by their direct Files count. Unlike the category and
                // target versions, the poses themselves are not refreshed here.
                if (_poses[i].Files.Count < 1)
                {
                    _poses.RemoveAt(i--);
                }
            }
            OnPropertyChanged("TotalFiles");
        }

        /// <summary>
        /// Libération des ressources
        /// </summary>
        protected override void OnDispose()
        {
            if (_poses != null)
            {
                foreach (ImportPoseDataModel pose in _poses)
                {
                    pose.Dispose();
                }
                _poses.Clear();
                _poses = null;
            }
        }

        #endregion // Methods
    }

    /// <summary>
    /// Data model pour une radio liste des poses
    /// </summary>
    public sealed class ImportPoseDataModel : BaseDataModel, IImport
    {
        #region Fields

        private bool _isDark;
        private bool _isGlobal;
        private long? _pose;
        private ObservableCollection<ImportFileDataModel> _files;

        #endregion // Fields

        #region Accessors

        /// <summary>
        /// Retourne ou défini la liste des éléments
        /// </summary>
        public ObservableCollection<ImportFileDataModel> Files
        {
            get { return _files; }
            set
            {
                if (_files != value)
                {
                    _files = value;
                    OnPropertyChanged("Files");
                }
            }
        }

        /// <summary>
        /// Retourne un booléen indiquant s'il s'agit d'une pose dark
        /// </summary>
        public bool IsDark
        {
            get { return _isDark; }
        }

        /// <summary>
        /// Retourne un booléen indiquant s'il s'agit d'une pose globale
        /// </summary>
        public bool IsGlobal
        {
            get { return _isGlobal; }
        }

        /// <summary>
        /// Retourne ou défini la pose
        /// </summary>
        public long? Pose
        {
            get { return _pose; }
            set
            {
                if (_pose != value)
                {
                    _pose = value;
                    OnPropertyChanged("Pose");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini le nombre de fichiers total
        /// </summary>
        public int TotalFiles
        {
            get { return GetTotalFiles(); }
        }

        #endregion // Accessors

        #region Constructor\Destructor

        /// <summary>
        /// Constructeur
        /// </summary>
        public ImportPoseDataModel(long? pose, bool isDark, bool isGlobal)
        {
            _isDark = isDark;
            _isGlobal = isGlobal;
            _pose = pose;
            _files = new ObservableCollection<ImportFileDataModel>();
        }

        #endregion // Constructor\Destructor

        #region Methods

        /// <summary>
        /// Test l'existance d'un fichier
        /// </summary>
        /// <param name="filename">Fichier à tester</param>
        /// <returns>Retourne un booléen</returns>
        public bool ExistFile(string filename)
        {
            bool exist = false;
            foreach (ImportFileDataModel file in _files)
            {
                exist |= file.ExistFile(filename);
            }
            return exist;
        }

        /// <summary>
        /// Retourne le nombre de fichiers total
        /// </summary>
        /// <returns>Nombre de fichiers</returns>
        public int GetTotalFiles()
        {
            int total = 0;
            for (int i = 0; i < _files.Count; i++)
                total += _files[i].GetTotalFiles();
            return total;
        }

        /// <summary>
        /// Rafraichit la liste des enfants
        /// </summary>
        public void Refresh()
        {
            // Only notifies. Pose regrouping is done by the parent, which moves files between
            // ImportPoseDataModel instances.
            OnPropertyChanged("TotalFiles");
        }

        /// <summary>
        /// Libération des ressources
        /// </summary>
        protected override void OnDispose()
        {
            if(_files != null)
            {
                foreach(var file in _files)
                {
                    file.Dispose();
                }
                _files.Clear();
                _files = null;
            }
        }

        #endregion // Methods
    }

    /// <summary>
    /// Data model pour radio liste des sources d'import
    /// </summary>
    public sealed class ImportSourceDataModel : BaseDataModel, IImport, IComparable<ImportSourceDataModel>
    {
        #region Fields

        private bool _isSelected;
        private ImportSourceTypes _type;
        private Sources.SourceNightDataModel _night;
        private SourceEquipmentDataModel _equipment;
        private ObservableCollection<ImportCategoryDataModel> _categories;
        private List<string> _rejects;

        #endregion // Fields

        #region Accessors

        /// <summary>
        /// Retourne ou défini la liste des catégories
        /// </summary>
        public ObservableCollection<ImportCategoryDataModel> Categories
        {
            get { return _categories; }
            set
            {
                if(_categories != value)
                {
                    _categories = value;
                    OnPropertyChanged("Categories");
                }
            }
        }

        /// <summary>
        /// Retourne ou défini l'équipement associé
        /// </summary>
        public SourceEquipmentDataModel Equipment
        {
            get { return _equipment; }
            set
            {
                if (_equipment != value)
                {
                    _equipment = value;
                    OnPropertyChanged("Equipment");
                }
            }
        }

        /// <summary>
        /// Retourne l'icone d'affichage
        /// </summary>
        public Uri Image
        {
            get
            {
                if (_type == ImportSourceTypes.ASIAir || _type == ImportSourceTypes.Seestar)
                    return new Uri("pack://application:,,,/Assets/ASIAirLogo.png", UriKind.RelativeOrAbsolute);
                if (_type == ImportSourceTypes.Custom)
                    return new Uri("pack://application:,,,/Assets/Icons/IconSettingGreen.png", UriKind.RelativeOrAbsolute);
                return new Uri("pack://application:,,,/Assets/Icons/IconGlobalGreen.png", UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// Retourne vrai s'il s'agit d'une source globale
        /// </summary>
        public bool IsGlobal
        {
            get { return _type == ImportSourceTypes.Global; }
        }

        /// <summary>
        /// Retourne ou défini si l'élément est sélectionné
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Retourne le nom de l'élement
        /// </summary>
        public string Label
        {
            get
            {
                if (_type == ImportSourceTypes.ASIAir)
                    return "ASIAir";
                if (_type == ImportSourceTypes.Seestar)
                    return "Seestar";
                if (_type == ImportSourceTypes.Custom)
                    return "Personnalisé";
                return "Global";
            }
        }

        /// <summary>
        /// Retourne ou défini la nuit
        /// </summary>
        public Sources.SourceNightDataModel Night
        {
            get { return _night; }
            set
            {
                if (_night != value)
                {
                    _night = value;
                    // The value must not be null. The assigned night is put in transitive mode
                    // each time a new one is set.
                    _night.TransitiveMode = true;
                    OnPropertyChanged("Night");
                }
            }
        }

        /// <summary>
        /// Retourne les noms des cibles inconnues du référentiel, dont les fichiers restent hors de l'import
        /// </summary>
        public List<string> Rejects
        {
            get { return _rejects; }
        }

        /// <summary>
        /// Retourne ou défini le nombre de fichiers total
        /// </summary>
        public int TotalFiles
        {
            get { return GetTotalFiles(); }
        }

        /// <summary>
        /// Retourne ou défini le type de source
        /// </summary>
        public ImportSourceTypes Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        #endregion // Accessors

        #region Constructor\Destructor

        /// <summary>
        /// Constructeur
        /// </summary>
        public ImportSourceDataModel(ImportSourceTypes type)
        {
            _type = type;
            _equipment = null;
            _isSelected = false;
            _categories = new ObservableCollection<ImportCategoryDataModel>();
            _rejects = new List<string>();
            // The category set depends on the type. Global has only bias and dark. Seestar has no
            // calibration categories. Other types have no Stacked or Result category, so Add
            // returns false for those files.
            if (_type == ImportSourceTypes.Global)
            {
                _categories.Add(new ImportCategoryDataModel(FileCategories.GlobalBias, false));
                _categories.Add(new ImportCategoryDataModel(FileCategories.GlobalDark, true));
            }
            else if (_type == ImportSourceTypes.Seestar)
            {
                _categories.Add(new ImportCategoryDataModel(FileCategories.Light, false));
                _categories.Add(new ImportCategoryDataModel(FileCategories.Stacked, false));
                _categories.Add(new ImportCategoryDataModel(FileCategories.Video, false));
                _categories.Add(new ImportCategoryDataModel(FileCategories.Result, false));
            }
            else
            {
                _categories.Add(new ImportCategoryDataModel(FileCategories.Bias, false));
                _categories.Add(new ImportCategoryDataModel(FileCategories.Dark, true));
                _categories.Add(new ImportCategoryDataModel(FileCategories.Flat, false));
                _categories.Add(new ImportCategoryDataModel(FileCategories.Light, false));
                _categories.Add(new ImportCategoryDataModel(FileCategories.Mosaic, false));
                _categories.Add(new ImportCategoryDataModel(FileCategories.Video, false));
            }
        }

        #endregion // Constructor\Destructor

        #region Methods

        /// <summary>
        /// Comparaison
        /// </summary>
        /// <param name="other">Etat à comparer</param>
        /// <returns>Résultat de la comparaison</returns>
        public int CompareTo(ImportSourceDataModel other)
        {
            // Sources without a night order before sources with one. Otherwise they are ordered by
            // night date, as used by ByNight's Sort.
            if (_night == null)
                return -1;
            if (other.Night == null)
                return 1;
            return Night.Date.CompareTo(other.Night.Date);
        }

        /// <summary>
        /// Range un fichier dans sa catégorie, sa cible, sa mosaïque et sa pose
        /// </summary>
        /// <param name="file">Fichier analysé</param>
        /// <returns>Faux si la source n'a pas la catégorie du fichier ou si sa cible est inconnue du référentiel</returns>
        public bool Add(ImportFileDataModel file)
        {
            // Le répertoire du fichier porte la cible et la case de mosaïque (M31_1-2)
            var directory = Path.GetFileName(file.FileDirectory).GetTarget();
            // Order matters: an Image media type always goes to Result before the source type is
            // checked. Then come calibration types, video, stacked, and a mosaic directory.
            // Anything else stays Light.
            FileCategories type = FileCategories.Light;
            if (file.MediaType == MediaType.Image)
                type = FileCategories.Result;
            else if (file.SourceType == SourceTypes.Bias)
                type = IsGlobal ? FileCategories.GlobalBias : FileCategories.Bias;
            else if (file.SourceType == SourceTypes.Dark)
                type = IsGlobal ? FileCategories.GlobalDark : FileCategories.Dark;
            else if (file.SourceType == SourceTypes.Flat)
                type = FileCategories.Flat;
            else if (file.SourceType == SourceTypes.Video)
                type = FileCategories.Video;
            else if (file.IsStacked)
                type = FileCategories.Stacked;
            else if (directory.IsMosaic)
                type = FileCategories.Mosaic;

            // A category absent from this source drops the file with false, and the file is not
            // recorded in Rejects.
            ImportCategoryDataModel category = GetCategory(type);
            if (category == null)
                return false;

            // La cible sous son nom système (TAR_ID) du référentiel, le nom lu est affiché ; une cible inconnue est rejetée
            string name = file.Target ?? directory.Name;
            string target = null;
            // Only target-based categories need the referential lookup. Bias, dark and flat files
            // are stored without a target. An unknown target is recorded once in Rejects, and the
            // file is dropped.
            if (type == FileCategories.Light || type == FileCategories.Stacked || type == FileCategories.Mosaic || type == FileCategories.Video || type == FileCategories.Result)
            {
                target = MainViewModel.Instance.Referential.Commands.GetSystemName(name);
                if (target == null)
                {
                    if (!_rejects.Contains(name))
                        _rejects.Add(name);
                    return false;
                }
            }

            // Tree shape by category. Bias, Flat and GlobalBias hold files directly. Darks are
            // grouped by pose. Video and Result are grouped by target with files directly. Mosaic
            // goes target, then tile (X, Y), then pose. Light and Stacked go target, then pose.
            switch (type)
            {
                case FileCategories.Bias:
                case FileCategories.Flat:
                case FileCategories.GlobalBias:
                    category.Files.Add(file);
                    break;
                case FileCategories.Dark:
                case FileCategories.GlobalDark:
                    // Dark pose groups are marked dark and take the global flag of this source.
                    category.Items.GetItem((ImportPoseDataModel p) => p.Pose == file.Pose, () => new ImportPoseDataModel(file.Pose, true, IsGlobal)).Files.Add(file);
                    break;
                case FileCategories.Video:
                case FileCategories.Result:
                    // Target groups are keyed by system name, while the name that was read is kept
                    // for display.
                    category.Items.GetItem((ImportTargetDataModel p) => p.Target == target, () => new ImportTargetDataModel(target, name, false, type)).Files.Add(file);
                    break;
                case FileCategories.Mosaic:
                    // Mosaic targets are created with isContentPose false, because their items are
                    // tiles, not poses, and Refresh must not cast them to poses.
                    ImportTargetDataModel mosaicTarget = category.Items.GetItem((ImportTargetDataModel p) => p.Target == target, () => new ImportTargetDataModel(target, name, false, type));
                    ImportMosaicDataModel mosaic = mosaicTarget.Items.GetItem((ImportMosaicDataModel p) => p.MosaicX == directory.MosaicX && p.MosaicY == directory.MosaicY, () => new ImportMosaicDataModel(directory.MosaicX, directory.MosaicY));
                    mosaic.Poses.GetItem((ImportPoseDataModel p) => p.Pose == file.Pose, () => new ImportPoseDataModel(file.Pose, false, false)).Files.Add(file);
                    break;
                default:
                    // Light and Stacked targets pass isContentPose true, so
                    // ImportTargetDataModel.Refresh regroups their poses after edits.
                    ImportTargetDataModel lightTarget = category.Items.GetItem((ImportTargetDataModel p) => p.Target == target, () => new ImportTargetDataModel(target, name, true, type));
                    lightTarget.Items.GetItem((ImportPoseDataModel p) => p.Pose == file.Pose, () => new ImportPoseDataModel(file.Pose, false, false)).Files.Add(file);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Répartit les fichiers d'un appareil (ASIAir, Seestar) en une source par nuit d'observation, triées par date
        /// </summary>
        /// <param name="type">Type des sources</param>
        /// <param name="files">Fichiers analysés</param>
        /// <param name="night">Nuit d'une date (existante ou à créer)</param>
        /// <param name="rejects">Noms des cibles inconnues du référentiel</param>
        /// <returns>Sources ayant des fichiers</returns>
        public static List<ImportSourceDataModel> ByNight(ImportSourceTypes type, List<ImportFileDataModel> files, Func<DateTime, Sources.SourceNightDataModel> night, out List<string> rejects)
        {
            Dictionary<DateTime, ImportSourceDataModel> sources = new Dictionary<DateTime, ImportSourceDataModel>();
            foreach (ImportFileDataModel file in files)
            {
                // A file without a Date falls back to the last write time of its file on disk. The
                // night key comes from that date, so files from one night share a source.
                DateTime date = (file.Date ?? File.GetLastWriteTime(file.Filename)).GetNightDate();
                if (!sources.TryGetValue(date, out ImportSourceDataModel source))
                {
                    source = new ImportSourceDataModel(type);
                    // The night factory is called once per distinct night date.
                    source.Night = night(date);
                    sources.Add(date, source);
                }
                source.Add(file);
            }

            // Rejects from every night are merged, with duplicate names removed.
            rejects = sources.Values.SelectMany(p => p.Rejects).Distinct().ToList();
            // Sources whose files were all refused are left out of the result. The rest are
            // ordered through CompareTo, by night date.
            List<ImportSourceDataModel> result = sources.Values.Where(p => p.TotalFiles > 0).ToList();
            result.Sort();
            return result;
        }

        /// <summary>
        /// Analyse les fichiers d'un répertoire et de ses sous-répertoires (Seestar : vidéos et images résultats comprises)
        /// </summary>
        /// <param name="type">Type de la source</param>
        /// <param name="directory">Répertoire choisi</param>
        /// <param name="filters">Codes des filtres connus</param>
        /// <returns>Fichiers reconnus</returns>
        public static async Task<List<ImportFileDataModel>> ReadFiles(ImportSourceTypes type, string directory, string[] filters)
        {
            List<ImportFileDataModel> files = new List<ImportFileDataModel>();
            // The chosen directory is put first so its own files are read along with every
            // subdirectory at any depth.
            foreach (string path in Directory.GetDirectories(directory, "*", SearchOption.AllDirectories).Prepend(directory))
            {
                List<string> names = path.GetAstroFiles();
                // Seestar sources also read result files, which ImportSourceDataModel.Add files
                // under Result.
                if (type == ImportSourceTypes.Seestar)
                {
                    // Sans les vignettes (_thn) qui accompagnent chaque image
                    names.AddRange(path.GetResultFiles().Where(p => !Path.GetFileNameWithoutExtension(p).EndsWith("_thn")));
                }

                foreach (string name in names)
                {
                    AstroFileModes mode = AstroFileModes.Auto;
                    // Seestar files get an explicit mode by media type. Every other source lets
                    // AstroFile detect it (Auto).
                    if (type == ImportSourceTypes.Seestar)
                        mode = name.GetMediaType() == MediaType.Video ? AstroFileModes.SeestarVideo : AstroFileModes.SeestarImage;

                    AstroFile file = new AstroFile(name, mode, filters);
                    // Files are initialized one after another. Files that are not valid after
                    // initialization are dropped silently.
                    await file.Initialize();
                    if (file.IsValid)
                        files.Add(new ImportFileDataModel(file));
                }
            }
            return files;
        }

        /// <summary>
        /// Test l'existance d'un fichier
        /// </summary>
        /// <param name="filename">Fichier à tester</param>
        /// <returns>Retourne un booléen</returns>
        public bool ExistFile(string filename)
        {
            bool exist = false;
            foreach (ImportCategoryDataModel category in _categories)
            {
                exist |= category.ExistFile(filename);
            }
            return exist;
        }

        /// <summary>
        /// Retourne la catégorie associée
        /// </summary>
        /// <param name="category">Catégorie</param>
        /// <returns>Retourne la catégorie associée</returns>
        public ImportCategoryDataModel GetCategory(FileCategories category)
        {
            // Returns null when this source has no such category. Add relies on that to refuse the
            // file.
            return _categories.Where(p => p.Category == category).FirstOrDefault();
        }

        /// <summary>
        /// Retourne le nombre de fichiers total
        /// </summary>
        /// <returns>Nombre de fichiers</returns>
        public int GetTotalFiles()
        {
            int total = 0;
            for (int i = 0; i < _categories.Count; i++)
                total += _categories[i].GetTotalFiles();
            return total;
        }

        /// <summary>
        /// Rafraichit la liste des enfants
        /// </summary>
        public void Refresh()
        {
            foreach (ImportCategoryDataModel category in _categories)
            {
                category.Refresh();
            }
            OnPropertyChanged("TotalFiles");
        }

        /// <summary>
        /// Libération des ressources
        /// </summary>
        protected override void OnDispose()
        {
            if (_night != null)
            {
                _night.Dispose();
                _night = null;
            }
            if (_equipment != null)
            {
                _equipment.Dispose();
                _equipment = null;
            }
            if (_categories != null)
            {
                foreach (var category in _categories)
                {
                    category.Dispose();
                }
                _categories.Clear();
                _categories = null;
            }
        }

        #endregion // Methods
    }

    /// <summary>
    /// Source manual target
    /// </summary>
    public sealed class ImportTargetDataModel : BaseDataModel, IImport
    {
        #region Fields

        private bool _isContentPose;
        private bool _showCounter;
        private string _target;
        private string _name;
        private ObservableCollection<IImport> _items;
        private ObservableCollection<ImportFileDataModel> _files;

        #endregion // Fields

        #region Accessors

        /// <summary>
        /// Liste des fichiers
        /// </summary>
        public ObservableCollection<ImportFileDataModel> Files
        {
            get { return _files; }
            set
            {
                if(_files != value)
                {
                    _files = value;
                    OnPropertyChanged("Files");
                }
            }
        }

        /// <summary>
        /// Retourne un booléen indiquant s'il s'agit d'une pose dark
        /// </summary>
        public bool IsContentPose
        {
            get { return _isContentPose; }
        }

        /// <summary>
        /// Liste des enfants
        /// </summary>
        public ObservableCollection<IImport> Items
        {
            get { return _items; }
            set
            {
                if (_items != value)
                {
                    _items = value;
                    OnPropertyChanged("Items");
                }
            }
        }

        /// <summary>
        /// Retourne la cible
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Retourne vrai s'il faut afficher le nombre de fichiers
        /// </summary>
        public bool ShowCounter
        {
            get { return _showCounter && _files.Count > 0; }
        }

        /// <summary>
        /// Retourne la cible
        /// </summary>
        public string Target
        {
            get { return _target; }
            set
            {
                if (_target != value)
                {
                    _target = value;
                    OnPropertyChanged("Target");
                }
            }
        }

        /// <summary>
        /// Retourne le nombre de fichiers total
        /// </summary>
        public int TotalFiles
        {
            get { return GetTotalFiles(); }
        }

        #endregion // Accessors

        #region Constructor\Destructor

        /// <summary>
        /// Constructeur
        /// </summary>
        public ImportTargetDataModel(string target, string name, bool isContentPose, FileCategories category)
        {
            _target = target;
            _name = name;
            _items = new ObservableCollection<IImport>();
            _isContentPose = isContentPose;
            _files = new ObservableCollection<ImportFileDataModel>();
            // Only Result and Video targets hold files directly, so only they can show a counter.
            _showCounter = category == FileCategories.Result || category == FileCategories.Video;
        }

        #endregion // Constructor\Destructor

        #region Methods

        /// <summary>
        /// Test l'existance d'un fichier
        /// </summary>
        /// <param name="filename">Fichier à tester</param>
        /// <returns>Retourne un booléen</returns>
        public bool ExistFile(string filename)
        {
            bool exist = false;
            foreach(ImportFileDataModel file in _files)
            {
                exist |= file.ExistFile(filename);
            }
            foreach (IImport item in _items)
            {
                exist |= item.ExistFile(filename);
            }
            return exist;
        }

        /// <summary>
        /// Retourne le nombre de fichiers total
        /// </summary>
        /// <returns>Nombre de fichiers</returns>
        public int GetTotalFiles()
        {
            int total = 0;
            for (int i = 0; i < _files.Count; i++)
                total += _files[i].GetTotalFiles();
            for (int i = 0; i < _items.Count; i++)
                total += _items[i].GetTotalFiles();
            return total;
        }

        /// <summary>
        /// Rafraichit la liste des enfants
        /// </summary>
        public void Refresh()
        {
            // Filtrage des poses
            if (_isContentPose)
            {
                // Precondition: when _isContentPose is true, every item must be an
                // ImportPoseDataModel. Files whose Pose was edited move to the matching pose
                // group, which is created if missing and is never global.
                for (int sourceIndex = 0; sourceIndex < _items.Count; sourceIndex++)
                {
                    ImportPoseDataModel source = (ImportPoseDataModel)_items[sourceIndex];
                    for (int fileIndex = 0; fileIndex < source.Files.Count; fileIndex++)
                    {
                        if (source.Files[fileIndex].Pose != source.Pose)
                        {
                            ImportPoseDataModel dest = _items.Where(p => ((ImportPoseDataModel)p).Pose == source.Files[fileIndex].Pose).Select(p => (ImportPoseDataModel)p).FirstOrDefault();
                            if (dest == null)
                            {
                                dest = new ImportPoseDataModel(source.Files[fileIndex].Pose, source.IsDark, false);
                                _items.Add(dest);
                            }
                            dest.Files.Add(source.Files[fileIndex]);
                            // The decrement keeps fileIndex on the file that slid into the removed
                            // slot.
                            source.Files.RemoveAt(fileIndex--);
                        }
                    }
                }
            }

            // Mise à jour des poses
            for (int childIndex = 0; childIndex < _items.Count; childIndex++)
            {
                // Children are refreshed first, so mosaic tiles regroup their poses before the
                // empty-check. The decrement avoids skipping the next item.
                _items[childIndex].Refresh();
                if (_items[childIndex].TotalFiles < 1)
                {
                    _items.RemoveAt(childIndex--);
                }
            }
            OnPropertyChanged("ShowCounter");
            OnPropertyChanged("TotalFiles");
        }

        /// <summary>
        /// Libération des ressources
        /// </summary>
        protected override void OnDispose()
        {
            if (_items != null)
            {
                foreach (var item in _items)
                {
                    item.Dispose();
                }
                _items.Clear();
                _items = null;
            }
            if (_files != null)
            {
                foreach (var item in _files)
                {
                    item.Dispose();
                }
                _files.Clear();
                _files = null;
            }
        }

        #endregion // Methods
    }
}
