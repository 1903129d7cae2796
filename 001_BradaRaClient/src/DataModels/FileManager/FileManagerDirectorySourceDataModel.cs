/*
 * Root node of a file-manager directory tree for one file category over a directory path. Children
 * are created lazily: the constructor puts a single null placeholder into Childs, and when
 * IsExpanded first turns true, LoadChilds scans the subdirectories and replaces the placeholder
 * with year, equipment or catalog nodes, chosen by the category. GetParentCategory walks any
 * node's Parent chain up to the nearest source node, so nodes lower in the tree read their
 * category from here.
 */
using System.Collections.ObjectModel;
using System.IO;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;

namespace BradaRa.Client.DataModels.FileManager;

/// <summary>
///     Child : FileManagerYearDataModel, FileManagerEquipmentDataModel or FileManagerCatalogDataModel
/// </summary>
public sealed class FileManagerDirectorySourceDataModel : BaseDataModel<string>, IFileManagerDirectory
{
    #region Members

    private Uri? _icon;
    private bool _isExpanded;
    private bool _expandLoaded;
    private readonly FileCategories _category;
    private ObservableCollection<IFileManagerDirectory>? _childs;

    #endregion

    #region Properties

    public FileCategories Category => _category;

    /// <summary>
    /// Raises PropertyChanged only when a different collection instance is assigned, which
    /// LoadChilds does once on a successful scan.
    /// </summary>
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
                // Only the change from false to true loads children. Collapsing keeps the loaded
                // children, and the _expandLoaded guard in LoadChilds makes later expands no-ops.
                if (_isExpanded)
                {
                    LoadChilds();
                }
            }
        }
    }

    public bool IsExpandedLoaded => _expandLoaded;

    public string Name => _category.ToString();

    /// <summary>
    /// Always null, which ends the upward walk in GetParentCategory at this node.
    /// </summary>
    public IFileManagerDirectory? Parent => null;

    public string Path => _data;

    #endregion

    #region Ctor

    public FileManagerDirectorySourceDataModel(string data, FileCategories category) : base(data)
    {
        _category = category;
        _isExpanded = false;

        // A single null placeholder stays here until LoadChilds runs, so consumers and OnDispose
        // must tolerate a null element, as the ch?.Dispose() call there does.
        _childs = new ObservableCollection<IFileManagerDirectory> { null! };
        _icon = new Uri(@"pack://application:,,,/Assets/Icons/IconTelescopeGreen.png", UriKind.RelativeOrAbsolute);
    }

    #endregion

    #region Public methods

    public List<FileManagerFileDataModel> GetFiles()
    {
        return null!;
    }

    public void LoadChilds()
    {
        try
        {
            if (_expandLoaded)
            {
                return;
            }

            var directoryPaths = Directory.GetDirectories(_data);
            var datas = new List<IFileManagerDirectory>();

            foreach (var directoryPath in directoryPaths)
            {
                // Keeps the text after the last backslash, so a path ending in \42 gives "42".
                // With no backslash, LastIndexOf returns -1 and the whole path is kept.
                var name = directoryPath[(directoryPath.LastIndexOf('\\') + 1)..];

                if (_category == FileCategories.Bias || _category == FileCategories.Dark ||
                    _category == FileCategories.Flat)
                {
                    // A non-numeric folder name throws here. The catch reports it and leaves
                    // Childs and _expandLoaded unchanged, so collapsing and expanding again
                    // retries the whole scan.
                    var year = long.Parse(name);
                    datas.Add(new FileManagerYearDataModel(year, directoryPath, this));
                }
                else if (_category == FileCategories.GlobalBias || _category == FileCategories.GlobalDark)
                {
                    var id = long.Parse(name);
                    var result = MainViewModel.Instance.Source!.Commands!.EquipmentDetail(id);
                    datas.Add(new FileManagerEquipmentDataModel(result, directoryPath, this));
                }
                else
                {
                    var result = MainViewModel.Instance.Source!.Commands!.ReferentialCatalogByCode(name);
                    datas.Add(new FileManagerCatalogDataModel(result, directoryPath, this));
                }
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

    #region Static methods

    /// <summary>
    /// Returns the category of the first source node on the Parent chain, starting with the node
    /// itself. It returns null for a null start or for a chain with no source node. For example, a
    /// night under a target under a Light source yields Light.
    /// </summary>
    public static FileCategories? GetParentCategory(IFileManagerDirectory? parent)
    {
        FileCategories? result = null;

        while (parent != null)
        {
            if (parent is FileManagerDirectorySourceDataModel source)
            {
                result = source.Category;
                break;
            }

            parent = parent.Parent;
        }

        return result;
    }

    #endregion
}
