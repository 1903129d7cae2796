/*
 * Tree node for one observing night, named by its date and, when present, its equipment. The
 * category from GetParentCategory sets it up. For Bias, Dark and Flat it starts expanded and
 * loaded with Childs left null. For any other category, the constructor scans the subfolders at
 * once into mosaic nodes. GetFiles lists the astro files in the night's directory, tagged with the
 * category and the night ID, plus a target ID for Light and Mosaic.
 */
using System.Collections.ObjectModel;
using System.IO;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.DataModels.FileManager;

/// <summary>
///     Child : FileManagerFileDataModel or FileManagerMosaicDataModel
/// </summary>
public sealed class FileManagerNightDataModel : BaseDataModel<DataNight>, IFileManagerDirectory
{
    #region Members

    private readonly Uri? _icon;
    private bool _isExpanded;
    private bool _expandLoaded;
    private readonly string _path = null!;
    private IFileManagerDirectory? _parent;
    private ObservableCollection<IFileManagerDirectory>? _childs;

    #endregion

    #region Properties

    public ObservableCollection<IFileManagerDirectory>? Childs 
    { 
        get => _childs;
        private set
        {
            if (_childs != value)
            {
                _childs = value;
                OnPropertyChanged(nameof(Childs));
            }
        }
    }

    public Uri? Icon => _icon;

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        { 
            if (_isExpanded != value)
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                if (_isExpanded)
                {
                    LoadChilds();
                }
            }
        }
    }

    public bool IsExpandedLoaded => _expandLoaded;

    public string Name 
    { 
        get 
        {
            var equipmentSuffix = string.Empty;
            if (_data!.Equipment != null)
            {
                equipmentSuffix = " ~ " + _data.Equipment.Name;
            }
            
            // The format gives the abbreviated weekday, a two-digit day and the full month name in
            // the current culture, followed by " ~ " and the equipment name when one is set.
            return _data!.Date.ToString("ddd dd MMMM") + equipmentSuffix;
        }
    }
    
    public IFileManagerDirectory? Parent => _parent;

    public string Path => _path;

    #endregion

    #region Ctor

    public FileManagerNightDataModel(DataNight data, string path, IFileManagerDirectory parent) : base(data)
    {
        _isExpanded = false;
        _expandLoaded = false;

        _path = path;
        _parent = parent;
        _icon = new Uri(@"pack://application:,,,/Assets/Icons/IconNightGreen.png", UriKind.RelativeOrAbsolute);

        // GetParentCategory walks up from this node, so _parent must already be assigned, and a
        // source node must exist above it. With none, .Value on the null result throws
        // InvalidOperationException.
        if (FileManagerDirectorySourceDataModel.GetParentCategory(this)!.Value is not (FileCategories.Bias or FileCategories.Dark or
            FileCategories.Flat))
        {
            // After a successful scan here, the load call in the IsExpanded setter returns at
            // once.
            LoadChilds();
        }
        else
        {
            // These categories skip scanning and never build a child collection.
            _isExpanded = true;
            _expandLoaded = true;
        }
    }

    #endregion

    #region Public methods

    public List<FileManagerFileDataModel> GetFiles()
    {
        var category = FileManagerDirectorySourceDataModel.GetParentCategory(this)!.Value;

        var files = _path!.GetAstroFiles();
        var result = new List<FileManagerFileDataModel>();

        foreach (var file in files)
        {
            long? targetID = null;

            if (category == FileCategories.Light || category == FileCategories.Mosaic)
            {
                // For Light and Mosaic, the parent's parent must be a target node. The lookup
                // combines this night's ID with that target's ID and is repeated for each file.
                var target = MainViewModel.Instance.Source!.Commands!.TargetDetailAllByNightName(_data!.ID, ((FileManagerTargetDataModel)_parent!.Parent!).GetData()!.ID);
                targetID = target.ID;
            }

            result.Add(new FileManagerFileDataModel(file, category, _data!.ID, targetID, null));
        }

        return result;
    }

    public void LoadChilds()
    {
        try
        {
            if (_expandLoaded)
            {
                return;
            }

            var directoryPaths = Directory.GetDirectories(_path);
            var datas = new List<IFileManagerDirectory>();

            foreach (var directoryPath in directoryPaths)
            {
                // Folder names must read "X-Y". For example, "3 - 7" splits into "3 " and " 7",
                // which are trimmed and parsed to 3 and 7. A name without a dash, or with
                // non-numbers, throws, and the catch reports it, leaving Childs unchanged.
                var positions = directoryPath[(directoryPath.LastIndexOf('\\') + 1)..].Split('-');
                var x = long.Parse(positions[0].Trim());
                var y = long.Parse(positions[1].Trim());

                datas.Add(new FileManagerMosaicDataModel(x, y, directoryPath, this));
            }

            Childs = new ObservableCollection<IFileManagerDirectory>(datas);
            _expandLoaded = true;
        }
        catch (Exception ex)
        {
            CoreMVVM.ShowError(ex, false);
        }
    }

    protected override void OnDispose()
    {
        _parent = null;

        if (_childs != null)
        {
            foreach (var ch in _childs)
            {
                ch?.Dispose();
            }
                
            _childs.Clear();
            _childs = null;
        }
    }

    #endregion
}
