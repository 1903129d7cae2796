using System.IO;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.DataModels.FileManager;

/// <summary>
///     Child : none
/// </summary>
public sealed class FileManagerFileDataModel : BaseDataModel<string>
{
    #region Members

    private bool _isSelected;
    private readonly MediaType _mediaType;
    private readonly DataFileBias? _bias = null;
    private readonly DataFileDark? _dark = null;
    private readonly DataFileFlat? _flat = null;
    private readonly DataFileLight? _light;
    private readonly DataFileMosaic? _mosaic;
    private readonly DataGlobalBias? _globalBias = null;
    private readonly DataGlobalDark? _globalDark = null;
    private readonly DataFileVideo? _video = null;
    private readonly DataResult? _result = null;
    private SourceFilterDataModel? _filter;
    private readonly FileCategories _category;

    #endregion

    #region Properties

    /// <summary>
    /// Only light, mosaic and flat records carry binning. The setter writes into the first one
    /// present, in that order.
    /// </summary>
    public string? Binning
    {
        get
        {
            if (_light != null)
            {
                return _light.Binning;
            }

            if (_mosaic != null)
            {
                return _mosaic.Binning;
            }

            if (_flat != null)
            {
                return _flat.Binning;
            }

            return null;
        }
        set
        {
            if (_light != null)
            {
                _light.Binning = value;
            }
            else if (_mosaic != null)
            {
                _mosaic.Binning = value;
            }
            else if (_flat != null)
            {
                _flat.Binning = value;
            }

            // The change is raised even when no record took the value.
            OnPropertyChanged(nameof(Binning));
        }
    }

    /// <summary>
    /// A video's Time is stored in milliseconds. For example, 90 s is stored as 90000.
    /// </summary>
    public TimeSpan? Duration
    {
        get
        {
            if (_video != null)
            {
                if (_video.Time.HasValue)
                {
                    return TimeSpan.FromMilliseconds(_video.Time.Value);
                }
            }

            return null;
        }

        set
        {
            if (_video != null)
            {
                // The cast truncates toward zero, so 1.7 ms is stored as 1.
                _video.Time = value == null ? null : (long)value.Value.TotalMilliseconds;
            }

            OnPropertyChanged(nameof(Duration));
        }
    }

    public string File => Path.GetFileName(_data!);
    public string FileName => _data!;
    public SourceFilterDataModel? Filter { get => _filter; set { if (_filter != value) { _filter = value; OnPropertyChanged(nameof(Filter)); } } }
    public long? Gain
    {
        get
        {
            if (_light != null)
            {
                return _light.Gain;
            }

            if (_mosaic != null)
            {
                return _mosaic.Gain;
            }

            return null;
        }
        set
        {
            if (_light != null)
            {
                _light.Gain = value;
            }
            else if (_mosaic != null)
            {
                _mosaic.Gain = value;
            }

            OnPropertyChanged(nameof(Gain));
        }
    }

    /// <summary>
    /// Returns 0 when no record was loaded, either because the lookup found nothing or because the
    /// category has no branch in the constructor.
    /// </summary>
    public long ID
    {
        get
        {
            if (_light != null)
            {
                return _light.ID;
            }

            if (_mosaic != null)
            {
                return _mosaic.ID;
            }

            if (_flat != null)
            {
                return _flat.ID;
            }

            if (_dark != null)
            {
                return _dark.ID;
            }

            if (_bias != null)
            {
                return _bias.ID;
            }

            if (_globalBias != null)
            {
                return _globalBias.ID;
            }

            if (_globalDark != null)
            {
                return _globalDark.ID;
            }

            if (_video != null)
            {
                return _video.ID;
            }

            if (_result != null)
            {
                return _result.ID;
            }

            return 0;
        }
    }

    /// <summary>
    /// Only light, mosaic and video records carry an Ignore flag. For every other kind, this reads
    /// false.
    /// </summary>
    public bool Ignore
    {
        get
        {
            if (_light != null)
            {
                return _light.Ignore;
            }

            if (_mosaic != null)
            {
                return _mosaic.Ignore;
            }

            if (_video != null)
            {
                return _video.Ignore;
            }

            return false;
        }
        set
        {
            if (_light != null)
            {
                _light.Ignore = value;
            }
            else if (_mosaic != null)
            {
                _mosaic.Ignore = value;
            }
            else if (_video != null)
            {
                _video.Ignore = value;
            }

            OnPropertyChanged(nameof(Ignore));
        }
    }

    public long? ISO
    {
        get
        {
            if (_light != null)
            {
                return _light.ISO;
            }

            if (_mosaic != null)
            {
                return _mosaic.ISO;
            }

            return null;
        }
        set
        {
            if (_light != null)
            {
                _light.ISO = value;
            }
            else if (_mosaic != null)
            {
                _mosaic.ISO = value;
            }

            OnPropertyChanged(nameof(ISO));
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected != value)
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                // The signal is sent only on a real change, after the property notification.
                SignalManager.SendSignal("SelectionChanged", this);
            }
        }
    }

    public MediaType MediaType => _mediaType;
    public FileCategories SourceType => _category;

    public long? Stack
    {
        get
        {
            if (_light != null)
            {
                return _light.Stack;
            }

            return null;
        }
        set
        {
            if (_light != null)
            {
                _light.Stack = value;
            }

            OnPropertyChanged(nameof(Stack));
        }
    }

    public bool IsStacked
    {
        get
        {
            if (_light != null)
            {
                return _light.Stacked;
            }

            return false;
        }
        set
        {
            if (_light != null)
            {
                _light.Stacked = value;
            }

            OnPropertyChanged(nameof(IsStacked));
        }
    }

    /// <summary>
    /// The exposure is read from the Time field of light, mosaic, dark or global dark records. The
    /// setter writes into the first one present.
    /// </summary>
    public long? Pose
    {
        get
        {
            if (_light != null)
            {
                return _light.Time;
            }

            if (_mosaic != null)
            {
                return _mosaic.Time;
            }

            if (_dark != null)
            {
                return _dark.Time;
            }

            if (_globalDark != null)
            {
                return _globalDark.Time;
            }

            return null;
        }
        set
        {
            if (_light != null)
            {
                _light.Time = value;
            }
            else if (_mosaic != null)
            {
                _mosaic.Time = value;
            }
            else if (_dark != null)
            {
                _dark.Time = value;
            }
            else if (_globalDark != null)
            {
                _globalDark.Time = value;
            }

            OnPropertyChanged(nameof(Pose));
        }
    }
    public long? Temperature
    {
        get
        {
            if (_light != null)
            {
                return _light.Temperature;
            }

            if (_mosaic != null)
            {
                return _mosaic.Temperature;
            }

            return null;
        }
        set
        {
            if (_light != null)
            {
                _light.Temperature = value;
            }
            else if (_mosaic != null)
            {
                _mosaic.Temperature = value;
            }

            OnPropertyChanged(nameof(Temperature));
        }
    }

    #endregion

    #region Ctor

    /// <summary>
    /// Lookups use only the file name, not the full path. For night-based categories, nightID and
    /// targetID narrow the match.
    /// </summary>
    public FileManagerFileDataModel(string data, FileCategories category, long? nightID, long? targetID, long? equipementID) : base(data)
    {
        _category = category;

        var file = Path.GetFileName(data);
        _mediaType = file.GetMediaType();

        // Result, GlobalBias and GlobalDark records are found by file name alone.
        if (category == FileCategories.Result)
        {
            _result = MainViewModel.Instance.Source!.Commands!.ResultDetailByFile(file);
        }
        else if (category == FileCategories.Bias)
        {
            _bias = MainViewModel.Instance.Source!.Commands!.FileBiasDetailAllByFile(file, nightID);
        }
        else if (category == FileCategories.Dark)
        {
            _dark = MainViewModel.Instance.Source!.Commands!.FileDarkDetailAllByFile(file, nightID);
        }
        else if (category == FileCategories.Flat)
        {
            _flat = MainViewModel.Instance.Source!.Commands!.FileFlatDetailAllByFile(file, nightID);
            // A filter wrapper is created only when both the record and its filter exist. This
            // item owns the wrapper and disposes it.
            if (_flat != null && _flat.Filter != null)
            {
                _filter = new SourceFilterDataModel(_flat.Filter);
            }
        }
        else if (category == FileCategories.Light)
        {
            // Video files under Light get a video record instead of a light record, so light-only
            // properties read null for them.
            if (_mediaType == MediaType.Video)
            {
                _video = MainViewModel.Instance.Source!.Commands!.FileVideoDetailAllByFile(file, nightID, targetID);
            }
            else
            {
                _light = MainViewModel.Instance.Source!.Commands!.FileLightDetailAllByFile(file, nightID, targetID);
                if (_light != null && _light.Filter != null)
                {
                    _filter = new SourceFilterDataModel(_light.Filter);
                }
            }
        }
        else if (category == FileCategories.Mosaic)
        {
            _mosaic = MainViewModel.Instance.Source!.Commands!.FileMosaicDetailAllByFile(file, nightID, targetID);
            if (_mosaic != null && _mosaic.Filter != null)
            {
                _filter = new SourceFilterDataModel(_mosaic.Filter);
            }
        }
        else if (category == FileCategories.GlobalBias)
        {
            _globalBias = MainViewModel.Instance.Source!.Commands!.GlobalBiasDetailByFile(file);
        }
        else if (category == FileCategories.GlobalDark)
        {
            _globalDark = MainViewModel.Instance.Source!.Commands!.GlobalDarkDetailByFile(file);
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// The file is removed from disk first, and then the record of whichever kind is loaded. If
    /// File.Delete throws, the record is kept. A file already missing on disk still has its record
    /// deleted.
    /// </summary>
    public void Delete()
    {
        if (System.IO.File.Exists(FileName))
        {
            System.IO.File.Delete(FileName);
        }
            
        if (_bias != null)
        {
            MainViewModel.Instance.Source!.Commands!.FileBiasDelete(_bias.ID);
            return;
        }

        if (_dark != null)
        {
            MainViewModel.Instance.Source!.Commands!.FileDarkDelete(_dark.ID);
            return;
        }

        if (_flat != null)
        {
            MainViewModel.Instance.Source!.Commands!.FileFlatDelete(_flat.ID);
            return;
        }

        if (_light != null)
        {
            MainViewModel.Instance.Source!.Commands!.FileLightDelete(_light.ID);
            return;
        }

        if (_mosaic != null)
        {
            MainViewModel.Instance.Source!.Commands!.FileMosaicDelete(_mosaic.ID);
            return;
        }

        if (_video != null)
        {
            MainViewModel.Instance.Source!.Commands!.FileVideoDelete(_video.ID);
            return;
        }

        if (_globalBias != null)
        {
            MainViewModel.Instance.Source!.Commands!.GlobalBiasDelete(_globalBias.ID);
            return;
        }

        if (_globalDark != null)
        {
            MainViewModel.Instance.Source!.Commands!.GlobalDarkDelete(_globalDark.ID);
            return;
        }

        if (_result != null)
        {
            MainViewModel.Instance.Source!.Commands!.ResultDelete(_result.ID);
        }
    }

    public void Update()
    {
        if (_dark != null)
        {
            MainViewModel.Instance.Source!.Commands!.FileDarkUpdate(_dark);
        }
        else if (_light != null)
        {
            // The chosen filter is copied into the record before saving. A null Filter clears both
            // the filter ID and the filter object.
            if (_filter != null)
            {
                _light.FilterID = _filter.Code;
                _light.Filter = _filter.GetData();
            }
            else
            {
                _light.FilterID = null;
                _light.Filter = null;
            }

            MainViewModel.Instance.Source!.Commands!.FileLightUpdate(_light);
        }
        else if (_mosaic != null)
        {
            if (_filter != null)
            {
                _mosaic.FilterID = _filter.Code;
                _mosaic.Filter = _filter.GetData();
            }
            else
            {
                _mosaic.FilterID = null;
                _mosaic.Filter = null;
            }

            MainViewModel.Instance.Source!.Commands!.FileMosaicUpdate(_mosaic);
        }
        else if (_flat != null)
        {
            if (_filter != null)
            {
                _flat.FilterID = _filter.Code;
                _flat.Filter = _filter.GetData();
            }
            else
            {
                _flat.FilterID = null;
                _flat.Filter = null;
            }

            MainViewModel.Instance.Source!.Commands!.FileFlatUpdate(_flat);
        }
        else if (_video != null)
        {
            MainViewModel.Instance.Source!.Commands!.FileVideoUpdate(_video);
        }
        else if (_globalBias != null)
        {
            MainViewModel.Instance.Source!.Commands!.GlobalBiasUpdate(_globalBias);
        }
        else if (_globalDark != null)
        {
            MainViewModel.Instance.Source!.Commands!.GlobalDarkUpdate(_globalDark);
        }
        else if (_result != null)
        {
            MainViewModel.Instance.Source!.Commands!.ResultUpdate(_result);
        }
    }

    /// <summary>
    /// The filter wrapper belongs to this item and is released here.
    /// </summary>
    protected override void OnDispose()
    {
        if (_filter != null)
        {
            _filter.Dispose();
            _filter = null;
        }
    }

    #endregion
}
