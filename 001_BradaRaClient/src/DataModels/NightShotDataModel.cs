/*
 * Models one night's shooting folder. On construction it lists matching files directly in the
 * folder as lights, treats each subfolder holding files as a mosaic, and sorts both. It then
 * gathers the distinct binning, filter, gain, ISO, exposure and temperature values across all of
 * them into sorted lists and comma-separated display strings. Next it attaches the night's
 * information record, either taken from the shared NightInfos collection by date or loaded from
 * the night file and added there. Calibration counts come from the shared bias, dark and flat
 * collections by matching date.
 */
using System.IO;
using System.Linq;
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class NightShotDataModel : BaseDataModel<string>, IComparable<NightShotDataModel>
    {
        /// <summary>
        /// Display strings are built once in the constructor. Each is null when no value was found,
        /// except the exposure string, which stays empty.
        /// </summary>
        private string _isosString;
        private string _gainsString;
        private string _posesString;
        private string _binningString;
        private string _temperaturesString;
        private string _filtersString;
        /// <summary>
        /// The night this folder belongs to; it is the key for the lookups of night information and
        /// calibration sets.
        /// </summary>
        private readonly DateTime _date;
        private NightInfoDataModel _nightDatas;
        private List<int> _isos;
        private List<int> _gains;
        private List<float?> _temperatures;
        private List<PoseDataModel> _poses;
        private List<BinningTypes> _binnings;
        private List<AstroFilterDataModel> _filters;
        private List<AstroFileDataModel> _files;
        private List<AstroDirectoryDataModel> _mosaics;

        public List<BinningTypes> Binnings
        {
            get { return _binnings; }
        }

        public string BinningsString
        {
            get { return _binningString; }
        }

        /// <summary>
        /// The attached night record, null when neither the shared collection nor the night file
        /// supplied one.
        /// </summary>
        public NightInfoDataModel Datas
        {
            get { return _nightDatas; }
            set
            {
                if(_nightDatas!=value)
                {
                    _nightDatas=value;
                    OnPropertyChanged(nameof(Datas));
                }
            }
        }

        public DateTime Date
        {
            get { return _date; }
        }

        public string Directory
        {
            get { return _data; }
        }

        /// <summary>
        /// Searches the shared bias collection on each read for the entry with the same night date
        /// and returns its file count, or 0 when there is none. The dark and flat counts below work
        /// the same way.
        /// </summary>
        public int FileBiases
        {
            get
            {
                int ret = 0;
                NightShotDataModel biases = MainViewModel.Instance.Source.Biases.Where(p => p.Date==this._date).FirstOrDefault();

                if(biases!=null)
                {
                    ret=biases.Files.Count;
                }

                return ret;
            }
        }

        public int FileDarks
        {
            get
            {
                int ret = 0;
                NightShotDataModel darks = MainViewModel.Instance.Source.Darks.Where(p => p.Date==this._date).FirstOrDefault();

                if(darks!=null)
                {
                    ret=darks.Files.Count;
                }

                return ret;
            }
        }

        public int FileFlats
        {
            get
            {
                int ret = 0;
                NightShotDataModel flats = MainViewModel.Instance.Source.Flats.Where(p => p.Date==this._date).FirstOrDefault();

                if(flats!=null)
                {
                    ret=flats.Files.Count;
                }

                return ret;
            }
        }

        /// <summary>
        /// Counts the lights in this folder only, with ignored files still included.
        /// </summary>
        public int FileLights
        {
            get { return _files.Count; }
        }

        /// <summary>
        /// Counts mosaic subfolders, not the files inside them.
        /// </summary>
        public int FileMosaics
        {
            get { return _mosaics.Count; }
        }

        /// <summary>
        /// Replacing Files or Mosaics notifies only that property. The distinct-value lists and
        /// strings computed in the constructor are not rebuilt.
        /// </summary>
        public List<AstroFileDataModel> Files
        {
            get { return _files; }
            set
            {
                if(_files!=value)
                {
                    _files=value;
                    OnPropertyChanged(nameof(Files));
                }
            }
        }

        public List<AstroFilterDataModel> Filters
        {
            get { return _filters; }
        }

        public string FiltersString
        {
            get { return _filtersString; }
        }

        public List<int> Gains
        {
            get { return _gains; }
        }

        public string GainString
        {
            get { return _gainsString; }
        }

        /// <summary>
        /// False without a night record or when its description is blank.
        /// </summary>
        public bool HaveDescription
        {
            get { return _nightDatas!=null && !string.IsNullOrWhiteSpace(_nightDatas.Description); }
        }

        public bool HaveSite
        {
            get { return _nightDatas!=null && _nightDatas.Site!=null; }
        }

        /// <summary>
        /// True when a site is known or any file reported a temperature.
        /// </summary>
        public bool HaveSiteTemperature
        {
            get { return (_nightDatas!=null && _nightDatas.Site!=null) || (_temperatures.Count>0); }
        }

        public List<int> ISOs
        {
            get { return _isos; }
        }

        public string ISOString
        {
            get { return _isosString; }
        }

        public List<AstroDirectoryDataModel> Mosaics
        {
            get { return _mosaics; }
            set
            {
                if(_mosaics!=value)
                {
                    _mosaics=value;
                    OnPropertyChanged(nameof(Mosaics));
                }
            }
        }

        public List<PoseDataModel> Poses
        {
            get { return _poses; }
        }

        public string PosesString
        {
            get { return _posesString; }
        }

        public List<float?> Temperatures
        {
            get { return _temperatures; }
        }

        public string TemperaturesString
        {
            get { return _temperaturesString; }
        }

        public NightShotDataModel(string data, DateTime date):base(data)
        {
            _date=date;
            _files=new List<AstroFileDataModel>();
            _mosaics=new List<AstroDirectoryDataModel>();

            // Récupération de la liste des fichiers
            string[] filePaths = System.IO.Directory.GetFiles(this._data, "*.fit*");

            // Only files matching *.fit* whose model reports IsValid are kept as lights, and the
            // search does not descend into subfolders.
            foreach (string filePath in filePaths)
            {
                AstroFileDataModel file = new AstroFileDataModel(filePath);

                if(file.IsValid)
                {
                    this._files.Add(file);
                }
            }

            // Recherche des mosaiques
            string[] directoryPaths = System.IO.Directory.GetDirectories(this._data);

            // A subfolder becomes a mosaic only if its model found at least one file.
            foreach (string directoryPath in directoryPaths)
            {
                AstroDirectoryDataModel mosaic = new AstroDirectoryDataModel(directoryPath);

                if(mosaic.Files.Count>0)
                {
                    this._mosaics.Add(mosaic);
                }
            }

            // The sorting and the Generate steps below must follow the collection of files and
            // mosaics, since every step scans both lists.
            _files.Sort();
            _mosaics.Sort();

            // Extraction des propriétés "non unique" de la batch
            GenerateBinningDatas();
            GenerateFilterDatas();
            GenerateGainDatas();
            GenerateISODatas();
            GeneratePoseDatas();
            GenerateTemperatureDatas();

            // Informations complémentaires
            _nightDatas=MainViewModel.Instance.Source.NightInfos.Where(p => p.Date==this._date).FirstOrDefault();

            // When the shared collection has no record for this date, the night file is looked for
            // under the configured astro path in .datas/.nights/<year>/night_<yyyyMMdd>.dat. A
            // loaded record is wrapped and added to the shared collection, so later folders of the
            // same night reuse it.
            if(_nightDatas==null)
            {
                string filename = Path.Combine
                (
                    MainViewModel.Instance.Settings.PathAstro,
                    ".datas",
                    ".nights",
                    _date.ToString("yyyy"),
                    string.Format("night_{0}.dat", _date.ToString("yyyyMMdd"))
                );

                if(File.Exists(filename))
                {
                    NightInfo datas = NightInfo.Load(filename);

                    // A null result from Load leaves the folder without night information.
                    if(datas!=null)
                    {
                        _nightDatas=new NightInfoDataModel(datas);
                        MainViewModel.Instance.Source.NightInfos.Add(_nightDatas);
                    }
                }
            }
        }

        /// <summary>
        /// Orders folders chronologically by night date.
        /// </summary>
        public int CompareTo(NightShotDataModel other)
        {
            return Date.CompareTo(other.Date);
        }

        /// <summary>
        /// Resolves the code to a configured filter, then counts lights whose Filter is that same
        /// object. An empty code, or one matching no configured filter, leaves f null, so the count
        /// becomes the lights without a filter. Mosaic files are never counted.
        /// </summary>
        public int CountFilesByFilter(string filter)
        {
            int ret = 0;
            AstroFilterDataModel f = null;

            if(!string.IsNullOrWhiteSpace(filter))
            {
                f=MainViewModel.Instance.Source.Settings.Filters.Where(p => p.Code==filter).FirstOrDefault();
            }

            foreach (AstroFileDataModel file in _files)
            {
                if(file.Filter==f)
                {
                    ret++;
                }
            }

            return ret;
        }

        /// <summary>
        /// Resolves the code the same way as CountFilesByFilter, but returns the matching lights in
        /// their sorted order instead of a count.
        /// </summary>
        public List<AstroFileDataModel> GetFilesByFilter(string filter)
        {
            List<AstroFileDataModel> ret = new List<AstroFileDataModel>();
            AstroFilterDataModel f = null;

            if(!string.IsNullOrWhiteSpace(filter))
            {
                f=MainViewModel.Instance.Source.Settings.Filters.Where(p => p.Code==filter).FirstOrDefault();
            }

            foreach (AstroFileDataModel file in _files)
            {
                if(file.Filter==f)
                {
                    ret.Add(file);
                }
            }

            return ret;
        }

        /// <summary>
        /// Keeps every light when no night record exists. Otherwise it drops lights whose
        /// lower-cased name without extension is in FilesToIgnore, so entries in that list must be
        /// stored in lower case to match.
        /// </summary>
        public List<AstroFileDataModel> GetLightWithIgnore()
        {
            List<AstroFileDataModel> ret = new List<AstroFileDataModel>();

            // Lumière
            foreach (AstroFileDataModel light in _files)
            {
                if(_nightDatas==null || !_nightDatas.FilesToIgnore.Contains(light.NameWithoutExtension.ToLower()))
                {
                    ret.Add(light);
                }
            }

            return ret;
        }

        /// <summary>
        /// For each mosaic, builds a new directory model from the mosaic's data, with a fresh Files
        /// list holding only the files not ignored; it uses the same lower-case name match as
        /// GetLightWithIgnore. The original mosaic's Files list is not touched, and mosaics left
        /// with no files are omitted.
        /// </summary>
        public List<AstroDirectoryDataModel> GetMosaicWithIgnore()
        {
            List<AstroDirectoryDataModel> ret = new List<AstroDirectoryDataModel>();

            foreach (AstroDirectoryDataModel mosaic in _mosaics)
            {
                // Copie de la mosaique
                AstroDirectoryDataModel m = new AstroDirectoryDataModel(mosaic.GetData());
                m.Files=new List<AstroFileDataModel>();

                // Suppression des fichiers à ignorer
                foreach (AstroFileDataModel file in mosaic.Files)
                {
                    if(_nightDatas==null || !_nightDatas.FilesToIgnore.Contains(file.NameWithoutExtension.ToLower()))
                    {
                        m.Files.Add(file);
                    }
                }

                if(m.Files.Count>0)
                {
                    ret.Add(m);
                }
            }

            return ret;
        }

        /// <summary>
        /// Collects each distinct binning from lights and then mosaic files, skipping files without
        /// one. The values are sorted by enum order and their names joined with commas; the string
        /// becomes null when no file had a binning.
        /// </summary>
        private void GenerateBinningDatas()
        {
            this._binnings=new List<BinningTypes>();

            foreach (AstroFileDataModel file in _files)
            {
                if(file.Binning.HasValue)
                {
                    if(!this._binnings.Contains(file.Binning.Value))
                    {
                        this._binnings.Add(file.Binning.Value);
                    }
                }
            }

            foreach (AstroDirectoryDataModel mosaic in _mosaics)
            {
                foreach (AstroFileDataModel file in mosaic.Files)
                {
                    if(file.Binning.HasValue)
                    {
                        if(!this._binnings.Contains(file.Binning.Value))
                        {
                            this._binnings.Add(file.Binning.Value);
                        }
                    }
                }
            }

            this._binnings.Sort();

            // Génération du texte de description
            _binningString=string.Empty;

            foreach (BinningTypes binning in this._binnings)
            {
                if(_binningString!=string.Empty)
                {
                    _binningString+=", ";
                }

                _binningString+=binning.ToString();
            }

            if(string.IsNullOrWhiteSpace(_binningString))
            {
                _binningString=null;
            }
        }

        /// <summary>
        /// Collects distinct non-null filters from lights and mosaic files, with equality as
        /// List.Contains judges it. They are sorted by the filter model's ordering and their Name
        /// values joined; with no filters the string is null.
        /// </summary>
        private void GenerateFilterDatas()
        {
            _filters=new List<AstroFilterDataModel>();

            foreach (AstroFileDataModel file in _files)
            {
                if(file.Filter!=null && !_filters.Contains(file.Filter))
                {
                    _filters.Add(file.Filter);
                }
            }

            foreach (AstroDirectoryDataModel mosaic in _mosaics)
            {
                foreach (AstroFileDataModel file in mosaic.Files)
                {
                    if(file.Filter!=null && !_filters.Contains(file.Filter))
                    {
                        _filters.Add(file.Filter);
                    }
                }
            }

            _filters.Sort();

            // Génération du texte de description
            _filtersString=string.Empty;

            foreach (AstroFilterDataModel filter in _filters)
            {
                if(_filtersString!=string.Empty)
                {
                    _filtersString+=", ";
                }

                _filtersString+=filter.Name;
            }

            if(string.IsNullOrWhiteSpace(_filtersString))
            {
                _filtersString=null;
            }
        }

        /// <summary>
        /// Gathers distinct gains from all files, sorted ascending. For example, gains 120, 0 and
        /// 120 give the list 0, 120 and the text 0, 120.
        /// </summary>
        private void GenerateGainDatas()
        {
            _gains=new List<int>();

            foreach (AstroFileDataModel file in _files)
            {
                if(file.Gain.HasValue)
                {
                    if(!_gains.Contains(file.Gain.Value))
                    {
                        _gains.Add(file.Gain.Value);
                    }
                }
            }

            foreach (AstroDirectoryDataModel mosaic in _mosaics)
            {
                foreach (AstroFileDataModel file in mosaic.Files)
                {
                    if(file.Gain.HasValue)
                    {
                        if(!_gains.Contains(file.Gain.Value))
                        {
                            _gains.Add(file.Gain.Value);
                        }
                    }
                }
            }

            _gains.Sort();

            // Génération du texte de description
            _gainsString=string.Empty;

            foreach (int gain in _gains)
            {
                if(_gainsString!=string.Empty)
                {
                    _gainsString+=", ";
                }

                _gainsString+=gain.ToString();
            }

            if(string.IsNullOrWhiteSpace(_gainsString))
            {
                _gainsString=null;
            }
        }

        /// <summary>
        /// Gathers ISOs the same way as gains, but an ISO of 0 is shown as Auto. For example, ISOs
        /// 1600, 0 and 800 sort to 0, 800, 1600 and display as Auto, 800, 1600.
        /// </summary>
        private void GenerateISODatas()
        {
            _isos=new List<int>();

            foreach (AstroFileDataModel file in _files)
            {
                if(file.ISO.HasValue)
                {
                    if(!_isos.Contains(file.ISO.Value))
                    {
                        _isos.Add(file.ISO.Value);
                    }
                }
            }

            foreach (AstroDirectoryDataModel mosaic in _mosaics)
            {
                foreach (AstroFileDataModel file in mosaic.Files)
                {
                    if(file.ISO.HasValue)
                    {
                        if(!_isos.Contains(file.ISO.Value))
                        {
                            _isos.Add(file.ISO.Value);
                        }
                    }
                }
            }

            _isos.Sort();

            // Génération du texte de description
            _isosString=string.Empty;

            foreach (int iso in _isos)
            {
                if(_isosString!=string.Empty)
                {
                    _isosString+=", ";
                }

                if(iso==0)
                {
                    _isosString+="Auto";
                }
                else
                {
                    _isosString+=iso.ToString();
                }

            }

            if(string.IsNullOrWhiteSpace(_isosString))
            {
                _isosString=null;
            }
        }

        /// <summary>
        /// Keeps the first pose found for each distinct Time, scanning lights before mosaic files,
        /// then sorts with the pose model's ordering and joins the Label values. This string stays
        /// empty rather than null when there are no poses.
        /// </summary>
        private void GeneratePoseDatas()
        {
            _poses=new List<PoseDataModel>();

            foreach (AstroFileDataModel file in _files)
            {
                if(file.Pose!=null)
                {
                    if(_poses.Where(p => p.Time==file.Pose.Time).FirstOrDefault()==null)
                    {
                        _poses.Add(file.Pose);
                    }
                }
            }

            foreach (AstroDirectoryDataModel mosaic in _mosaics)
            {
                foreach (AstroFileDataModel file in mosaic.Files)
                {
                    if(file.Pose!=null)
                    {
                        if(_poses.Where(p => p.Time==file.Pose.Time).FirstOrDefault()==null)
                        {
                            _poses.Add(file.Pose);
                        }
                    }
                }
            }

            _poses.Sort();

            // Génération du texte de description
            _posesString=string.Empty;

            foreach (PoseDataModel pose in _poses)
            {
                if(_posesString!=string.Empty)
                {
                    _posesString+=", ";
                }

                _posesString+=pose.Label;
            }
        }

        /// <summary>
        /// Collects distinct temperatures. The Where/FirstOrDefault check yields null only when no
        /// equal value is already present, so each reading is added once. Values sort ascending and
        /// get a °C suffix, so -10 and -5 give -10°C, -5°C; the text is null when none exist.
        /// </summary>
        private void GenerateTemperatureDatas()
        {
            _temperatures=new List<float?>();

            foreach (AstroFileDataModel file in _files)
            {
                if(file.Temperature.HasValue)
                {
                    if(_temperatures.Where(p => p==file.Temperature).FirstOrDefault()==null)
                    {
                        _temperatures.Add(file.Temperature);
                    }
                }
            }

            foreach (AstroDirectoryDataModel mosaic in _mosaics)
            {
                foreach (AstroFileDataModel file in mosaic.Files)
                {
                    if(file.Temperature.HasValue)
                    {
                        if(_temperatures.Where(p => p==file.Temperature).FirstOrDefault()==null)
                        {
                            _temperatures.Add(file.Temperature);
                        }
                    }
                }
            }

            _temperatures.Sort();

            // Génération du texte de description
            _temperaturesString=string.Empty;

            // Null entries are skipped here, although the collection step above only adds values
            // that are present.
            foreach (float? temperature in _temperatures)
            {
                if(temperature.HasValue)
                {
                    if(_temperaturesString!=string.Empty)
                    {
                        _temperaturesString+=", ";
                    }

                    _temperaturesString+=temperature.ToString()+"°C";
                }
            }

            if(string.IsNullOrWhiteSpace(_temperaturesString))
            {
                _temperaturesString=null;
            }
        }
    }
}
