/*
 * Leaf tree node for one mosaic panel directory, named by its X and Y positions. GetFiles lists
 * the astro files in the directory. It tags each file with the Mosaic category, the parent night's
 * ID, and a target ID looked up from that night and from the target node two levels above the
 * night.
 */
using System.Collections.ObjectModel;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;

namespace BradaRa.Client.DataModels.FileManager;

/// <summary>
///     Child : FileManagerFileDataModel
/// </summary>
public sealed class FileManagerMosaicDataModel : BaseDataModel<string>, IFileManagerDirectory
{
    #region Members

    private readonly Uri? _icon;
    private readonly long _mosaicX = 0;
    private readonly long _mosaicY = 0;
    private IFileManagerDirectory? _parent;

    #endregion

    #region Properties

    public ObservableCollection<IFileManagerDirectory> Childs => null!;
    public Uri? Icon => _icon;
    public bool IsExpanded { get => true; set { } }
    public bool IsExpandedLoaded => true;
    /// <summary>
    /// Positions 2 and 3 give "2 - 3", the same X-Y form the night node parses from folder names.
    /// </summary>
    public string Name => _mosaicX.ToString() + " - " + _mosaicY.ToString();
    public IFileManagerDirectory? Parent => _parent;

    public string Path => _data!;

    #endregion

    #region Ctor

    public FileManagerMosaicDataModel(long mosaicX, long mosaicY, string data, IFileManagerDirectory parent) : base(data)
    {
        _mosaicX = mosaicX;
        _mosaicY = mosaicY;
        _parent = parent;
        _icon = new Uri(@"pack://application:,,,/Assets/Icons/IconMosaicGreen.png", UriKind.RelativeOrAbsolute);
    }

    #endregion

    #region Public methods

    public List<FileManagerFileDataModel> GetFiles()
    {
        var parent = Parent;

        var files = _data!.GetAstroFiles();
        var result = new List<FileManagerFileDataModel>();

        foreach (var file in files)
        {
            // The parent must be a night node whose grandparent is a target node, otherwise the
            // casts throw. Both the night read and the target lookup run again for every file,
            // with the same inputs.
            var night = ((FileManagerNightDataModel)parent!).GetData();
            var target = MainViewModel.Instance.Source!.Commands!.TargetDetailAllByNightName(night!.ID, ((FileManagerTargetDataModel)parent!.Parent!.Parent!).GetData()!.ID);

            result.Add(new FileManagerFileDataModel(file, FileCategories.Mosaic, night.ID, target.ID, null));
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
