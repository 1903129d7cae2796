/*
 * Tree node for one reference target, whose children are year directories loaded lazily on the
 * first expand. The category from GetParentCategory decides the setup. Under Result, the node
 * starts expanded and loaded with no children, and GetFiles lists result files. Otherwise it holds
 * a null placeholder child until LoadChilds replaces it, and GetFiles lists astro files. Files are
 * tagged with the category only, with no night, target or equipment ID.
 */
using System.Collections.ObjectModel;
using System.IO;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;

namespace BradaRa.Client.DataModels.FileManager;

/// <summary>
///     Child : FileManagerYearDataModel
/// </summary>
public sealed class FileManagerTargetDataModel : BaseDataModel<DataRefTarget>, IFileManagerDirectory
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

    public string Name => _data!.Name;

    public IFileManagerDirectory? Parent => _parent;

    public string Path => _path;

    #endregion

    #region Ctor

    public FileManagerTargetDataModel(DataRefTarget data, string path, IFileManagerDirectory parent) : base(data)
    {
        _isExpanded = false;
        _expandLoaded = false;

        _path = path;
        _parent = parent;
        _icon = new Uri(@"pack://application:,,,/Assets/Icons/IconTargetGreen.png", UriKind.RelativeOrAbsolute);

        // GetValueOrDefault avoids an exception when no source node is above. In that case the
        // enum's default value is what gets compared with Result.
        if (FileManagerDirectorySourceDataModel.GetParentCategory(this).GetValueOrDefault() is FileCategories.Result)
        {
            _isExpanded = true;
            _expandLoaded = true;
        }
        else
        {
            // Placeholder entry that LoadChilds replaces. The Result branch leaves _childs null
            // instead.
            _childs = new ObservableCollection<IFileManagerDirectory> { null! };
        }
    }

    #endregion

    #region Public methods

    public List<FileManagerFileDataModel>? GetFiles()
    {
        var category = FileManagerDirectorySourceDataModel.GetParentCategory(this);
        // With no source node above, there is no category to tag files with, so null is returned
        // instead of a list.
        if (!category.HasValue)
        {
            return null;
        }

        var files = category!.Value == FileCategories.Result ? _path!.GetResultFiles() : _path!.GetAstroFiles();
        var result = new List<FileManagerFileDataModel>();

        foreach (var file in files)
        {
            result.Add(new FileManagerFileDataModel(file, category!.Value, null, null, null));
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
                // Each subfolder name must parse as a whole number, so a folder named 12 becomes
                // year 12. Any other name throws, and the catch reports it. The placeholder then
                // stays and _expandLoaded stays false, so collapsing and expanding again retries
                // the scan.
                var year = long.Parse(directoryPath[(directoryPath.LastIndexOf('\\') + 1)..]);
                datas.Add(new FileManagerYearDataModel(year, directoryPath, this));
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
        // The parent link is cleared before the children are disposed, and ?. skips the null
        // placeholder if the children were never loaded.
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
