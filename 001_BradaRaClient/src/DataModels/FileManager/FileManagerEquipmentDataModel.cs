/*
 * Leaf tree node for one equipment item, bound to a directory path and a parent node. It always
 * reports itself as expanded and loaded, and LoadChilds does nothing. GetFiles lists the astro
 * files in its directory and tags each one with the parent's category and this equipment's ID.
 */
using System.Collections.ObjectModel;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.DataModels.FileManager;

/// <summary>
///     Child : FileManagerFileDataModel
/// </summary>
public sealed class FileManagerEquipmentDataModel : BaseDataModel<DataEquipment>, IFileManagerDirectory
{
    #region Members

    private readonly Uri? _icon;
    private readonly string _path = null!;
    private IFileManagerDirectory? _parent;

    #endregion

    #region Properties

    public ObservableCollection<IFileManagerDirectory> Childs => null!;
    public Uri? Icon => _icon;
    public bool IsExpanded { get => true; set { } }
    public bool IsExpandedLoaded => true;
    public string Name => _data!.Name;
    public IFileManagerDirectory? Parent => _parent;
    public string Path => _path;

    #endregion

    #region Ctor

    public FileManagerEquipmentDataModel(DataEquipment data, string path, IFileManagerDirectory parent) : base(data)
    {
        _path = path;
        _parent = parent;
        _icon = new Uri(@"pack://application:,,,/Assets/Icons/IconFiltersGreen.png", UriKind.RelativeOrAbsolute);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// The parent is cast to the source node type, so this node must be created under a
    /// FileManagerDirectorySourceDataModel, as that class's LoadChilds does. Any other parent makes
    /// the cast throw InvalidCastException. Night and target IDs are passed as null.
    /// </summary>
    public List<FileManagerFileDataModel> GetFiles()
    {
        var files = _path!.GetAstroFiles();
        var result = new List<FileManagerFileDataModel>();

        foreach (var file in files)
        {
            result.Add(new FileManagerFileDataModel(file,
                ((FileManagerDirectorySourceDataModel)_parent!).Category, null, null, _data!.ID));
        }

        return result;
    }

    public void LoadChilds()
    {
        
    }

    protected override void OnDispose()
    {
        _parent = null;
    }

    #endregion
}
