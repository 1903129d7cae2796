/*
 * Imports a legacy source folder into the database and then rearranges its files into a
 * night-based layout. Start runs the steps in a fixed order: schemas, legacy settings (filters and
 * sites), legacy nights, then bias, dark, flat, light and mosaic frames recorded against nights,
 * adding any missing night, and finally result files recorded and copied. The maps _mapSites and
 * _mapNights carry new database IDs from step to step, so each import relies on those before it.
 * Frame folders are then moved under year/date/night-ID folders found from the rows just written,
 * the legacy .datas folder is removed, and an optional save sync runs.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.Models.DataStructures.Compatibility;
using BradaRa.Client.Models.SourceManager;
using BradaRa.Client.ViewModels;
using BradaRa.Common;
using BradaRa.Common.SourceData;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace BradaRa.Client.Models.Convertions
{
    /// <summary>
    /// Scratch convertion helper
    /// </summary>
    public sealed class SourceConvertionScratch
    {
        #region Members

        /// <summary>
        /// Root of the legacy source; the Bias, Dark, Flat and Light folders and the .datas
        /// settings are read under it, and the new layout is built inside it.
        /// </summary>
        private string _directorySource;
        /// <summary>
        /// Legacy results folder whose per-target subfolders are copied into the source's Result
        /// folder.
        /// </summary>
        private string _directoryResults;
        private DatabaseEngine _manager;
        private DatabaseCommands _commands;
        /// <summary>
        /// Codes of the filters imported from legacy settings, handed to AstroFile when reading
        /// flats, lights and mosaic panels; set by ImportSourceSettings, so it is null before that
        /// runs.
        /// </summary>
        private List<string> _filters;
        /// <summary>
        /// Legacy site Guid to new site ID, filled by ImportSourceSettings and read by ImportNights
        /// to link each night to its site.
        /// </summary>
        private Dictionary<Guid, long> _mapSites;
        /// <summary>
        /// Night date in database date form to night ID; built by ImportNights from every stored
        /// night and extended by the frame imports whenever a frame falls on a night not yet
        /// stored.
        /// </summary>
        private Dictionary<long, long> _mapNights;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager">The database engine to use</param>
        /// <param name="directorySource">The legacy source directory.</param>
        /// <param name="directoryResult">The legacy result directory.</param>
        public SourceConvertionScratch(DatabaseEngine manager, string directorySource, string directoryResult)
        {
            _manager = manager;
            _directorySource = directorySource;
            _directoryResults = directoryResult;
            // All database writes and lookups below go through this command wrapper on the same
            // engine.
            _commands = new DatabaseCommands(manager);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the import
        /// <br />
        /// <br />
        /// NB:
        /// You can't directly create a real new source using this process as it fakes a source that was never created.
        /// You must fake a legacy source with the right name and manually create a source in the client software to create
        /// a valid structure an DB; then you will be able to import the legacy data into your software as if source was completly normal
        /// </summary>
        public void Start()
        {
            // The schemas must exist before any insert below.
            CreateSchemas();
            // Must run before ImportNights, which reads _mapSites, and before the flat, light and
            // mosaic imports, which read _filters.
            ImportSourceSettings();

            // Creates _mapNights; the frame imports below use it and would hit a null map if this
            // were skipped.
            ImportNights();
            // Wait blocks until each async import finishes, so the imports run one after another
            // and never update _mapNights at the same time.
            ImportBiases().Wait();
            ImportDarks().Wait();
            ImportFlats().Wait();
            ImportLights().Wait();
            ImportMosaics().Wait();
            // Copies result files into <source>\Result, which ProcessFileStructure later moves
            // into each target's result folder.
            ImportResults();

            // Runs after every import because each move looks up the file's night ID in the rows
            // written above.
            ProcessFileStructure();
            // The legacy settings and night files are removed only once every step that reads them
            // has finished.
            string existingDatas = Path.Combine(this._directorySource, ".datas");
            if (Directory.Exists(existingDatas))
            {
                Directory.Delete(existingDatas, true);
            }

            // Runs last, after the new layout is in place and .datas is gone.
            ProcessSaveData();
        }

        /// <summary>
        /// Creates the database schemas
        /// </summary>
        private void CreateSchemas()
        {
            // Both scripts are embedded resources of this assembly; a missing resource gives a
            // null stream and the StreamReader constructor then throws.
            Assembly assembly = Assembly.GetExecutingAssembly();

            using (Stream stream = assembly.GetManifestResourceStream($"BradaRa.Client.Assets.Database.Creation.sql"))
            {
                // Each script is decoded as Latin-1 and executed whole in a single call.
                using (StreamReader reader = new StreamReader(stream, Encoding.Latin1))
                {
                    string script = reader.ReadToEnd();
                    this._manager.Execute(script);
                }
            }

            // The references script runs second, after the base creation script.
            using (Stream stream = assembly.GetManifestResourceStream($"BradaRa.Client.Assets.Database.CreationReferences.sql"))
            {
                using (StreamReader reader = new StreamReader(stream, Encoding.Latin1))
                {
                    string script = reader.ReadToEnd();
                    this._manager.Execute(script);
                }
            }
        }

        /// <summary>
        /// Imports biases
        /// </summary>
        private async Task ImportBiases()
        {
            // Each direct subfolder of Bias is scanned for frame files; the subfolder name itself
            // is not parsed here.
            string biasDir = Path.Combine(_directorySource, "Bias");
            if (Directory.Exists(biasDir))
            {
                string[] years = Directory.GetDirectories(biasDir);
                foreach (string year in years)
                {
                    List<string> biases = year.GetAstroFiles();
                    foreach (string bias in biases)
                    {
                        // Bias and dark frames are read without a filter list, unlike flats and
                        // lights.
                        AstroFile file = new AstroFile(bias, AstroFileModes.Auto, null);
                        // Initialize must complete before Date is read; a file with no date makes
                        // Date.Value throw and stops the whole import.
                        await file.Initialize();

                        // The key is the night the frame belongs to, turned into the database date
                        // form used as the _mapNights key.
                        long nightKey = file.Date.Value.GetNightDate().ToDbDate();
                        if (!_mapNights.ContainsKey(nightKey))
                        {
                            // A frame on an unknown night creates a night holding only a date; the
                            // map entry is keyed from the stored night's date, which must give
                            // back nightKey for the lookup two lines down to succeed.
                            var newNight = _commands.NightAdd(null, null, nightKey.FromDbDate(), null, null);
                            _mapNights.Add(newNight.Date.ToDbDate(), newNight.ID);
                        }

                        // Only the file name is stored, not its path.
                        _commands.FileBiasAdd(_mapNights[nightKey], file.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Imports darks
        /// </summary>
        private async Task ImportDarks()
        {
            string darkDir = Path.Combine(_directorySource, "Dark");
            if (Directory.Exists(darkDir))
            {
                string[] years = Directory.GetDirectories(darkDir);
                foreach (string year in years)
                {
                    List<string> darks = year.GetAstroFiles();
                    foreach (string dark in darks)
                    {
                        AstroFile file = new AstroFile(dark, AstroFileModes.Auto, null);
                        await file.Initialize();

                        long nightKey = file.Date.Value.GetNightDate().ToDbDate();
                        if (!_mapNights.ContainsKey(nightKey))
                        {
                            var newNight = _commands.NightAdd(null, null, nightKey.FromDbDate(), null, null);
                            _mapNights.Add(newNight.Date.ToDbDate(), newNight.ID);
                        }

                        // Same flow as ImportBiases, with file.Pose also stored on the dark row.
                        _commands.FileDarkAdd(_mapNights[nightKey], file.Name, file.Pose);
                    }
                }
            }
        }

        /// <summary>
        /// Imports Flat
        /// </summary>
        private async Task ImportFlats()
        {
            string flatDir = Path.Combine(_directorySource, "Flat");
            if (Directory.Exists(flatDir))
            {
                string[] years = Directory.GetDirectories(flatDir);
                foreach (string year in years)
                {
                    List<string> flats = year.GetAstroFiles();
                    foreach (string flat in flats)
                    {
                        // Flats receive the imported filter codes, and the filter and binning read
                        // from the file are stored with the row.
                        AstroFile file = new AstroFile(flat, AstroFileModes.Auto, this._filters.ToArray());
                        await file.Initialize();

                        long nightKey = file.Date.Value.GetNightDate().ToDbDate();
                        if (!_mapNights.ContainsKey(nightKey))
                        {
                            var newNight = _commands.NightAdd(null, null, nightKey.FromDbDate(), null, null);
                            _mapNights.Add(newNight.Date.ToDbDate(), newNight.ID);
                        }

                        _commands.FileFlatAdd(_mapNights[nightKey], file.Name, file.Filter, file.Binning);
                    }
                }
            }
        }

        /// <summary>
        /// Imports lights
        /// </summary>
        private async Task ImportLights()
        {
            string lightDir = Path.Combine(_directorySource, "Light");
            if (Directory.Exists(lightDir))
            {
                string[] targetDirs = Directory.GetDirectories(lightDir);
                foreach (string targetDir in targetDirs)
                {
                    // The target name is the last path segment, so ...\Light\M31 gives "M31".
                    string targetName = targetDir.Split(Path.DirectorySeparatorChar).Last();
                    // Inside a target, each subfolder is scanned for frames as for biases.
                    string[] years = Directory.GetDirectories(targetDir);

                    foreach (string year in years)
                    {
                        List<string> lights = year.GetAstroFiles();
                        foreach (string light in lights)
                        {
                            // Lights are read with the imported filter codes, like flats.
                            AstroFile file = new AstroFile(light, AstroFileModes.Auto, this._filters.ToArray());
                            await file.Initialize();

                            long nightKey = file.Date.Value.GetNightDate().ToDbDate();
                            if (!_mapNights.ContainsKey(nightKey))
                            {
                                var newNight = _commands.NightAdd(null, null, nightKey.FromDbDate(), null, null);
                                _mapNights.Add(newNight.Date.ToDbDate(), newNight.ID);
                            }

                            // Targets belong to a night, so the name is looked up per night and a
                            // new target row is added the first time a night has frames for it.
                            DataTarget detailedTarget = _commands.TargetDetailByNightName(_mapNights[nightKey], targetName);
                            if (detailedTarget == null)
                            {
                                detailedTarget = _commands.TargetAdd(_mapNights[nightKey], targetName);
                            }

                            // Every light row gets the same fixed trailing arguments false, null
                            // and false.
                            _commands.FileLightAdd(detailedTarget.ID, file.Filter, file.Name, file.Pose, file.Binning, file.Temperature, file.ISO, file.Gain, false, null, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports mosaics
        /// </summary>
        private async Task ImportMosaics()
        {
            // Walks the same Light tree as ImportLights, but one level deeper, into panel folders
            // inside each target subfolder.
            string lightDir = Path.Combine(_directorySource, "Light");
            if (Directory.Exists(lightDir))
            {
                string[] targetDirs = Directory.GetDirectories(lightDir);
                foreach (string targetDir in targetDirs)
                {
                    string targetName = targetDir.Split(Path.DirectorySeparatorChar).Last();
                    string[] years = Directory.GetDirectories(targetDir);

                    foreach (string year in years)
                    {
                        string[] panels = Directory.GetDirectories(year);

                        if (panels.Length >= 1)
                        {
                            foreach (string panel in panels)
                            {
                                // Panel folders are named "X-Y": "3-2" gives posX 3 and posY 2,
                                // while "3-2-1" or "a-b" is skipped together with its files.
                                string[] panelAxis = panel.Split(Path.DirectorySeparatorChar).Last().Split('-');
                                if (panelAxis.Length == 2 && long.TryParse(panelAxis[0], out long posX) && long.TryParse(panelAxis[1], out long posY))
                                {
                                    List<string> lights = panel.GetAstroFiles();
                                    foreach (string light in lights)
                                    {
                                        // Panel frames are read with the imported filter codes,
                                        // like plain lights.
                                        AstroFile file = new AstroFile(light, AstroFileModes.Auto, this._filters.ToArray());
                                        await file.Initialize();

                                        long nightKey = file.Date.Value.GetNightDate().ToDbDate();
                                        if (!_mapNights.ContainsKey(nightKey))
                                        {
                                            var newNight = _commands.NightAdd(null, null, nightKey.FromDbDate(), null, null);
                                            _mapNights.Add(newNight.Date.ToDbDate(), newNight.ID);
                                        }

                                        // Target lookup and creation match ImportLights, so mosaic
                                        // frames share the target row of plain lights from the
                                        // same night.
                                        DataTarget detailedTarget = _commands.TargetDetailByNightName(_mapNights[nightKey], targetName);
                                        if (detailedTarget == null)
                                        {
                                            detailedTarget = _commands.TargetAdd(_mapNights[nightKey], targetName);
                                        }

                                        // The panel position parsed from the folder name is stored
                                        // with each frame.
                                        _commands.FileMosaicAdd(detailedTarget.ID, file.Filter, file.Name, posX, posY, file.Pose, file.Binning, file.Temperature, file.ISO, file.Gain, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports nights
        /// </summary>
        private void ImportNights()
        {
            // Legacy nights sit one file per night under a folder per site inside .datas\.nights.
            string nightsDir = Path.Combine(_directorySource, ".datas", ".nights");
            if (Directory.Exists(nightsDir))
            {
                string[] sites = Directory.GetDirectories(nightsDir);
                foreach (var site in sites)
                {
                    // Every file in a site folder is loaded as a night.
                    string[] siteNights = Directory.GetFiles(site);
                    foreach (var night in siteNights)
                    {
                        DeprecatedNightInfo infos = DeprecatedNightInfo.Load(night);
                        // A night keeps its site link only when that legacy site was imported by
                        // ImportSourceSettings; otherwise the site is null.
                        _commands.NightAdd(infos.Site.HasValue && _mapSites.ContainsKey(infos.Site.Value) ? _mapSites[infos.Site.Value] : null, default, infos.Date, infos.Title, infos.Description);
                    }
                }
            }

            // The map is rebuilt from every night in the database, not just those read here, so
            // nights stored before the run are reused by the frame imports; Dictionary.Add throws
            // if two stored nights share a date key.
            this._mapNights = new Dictionary<long, long>();
            foreach (var night in _commands.NightList())
            {
                this._mapNights.Add(night.Date.ToDbDate(), night.ID);
            }
        }

        /// <summary>
        /// Imports results
        /// </summary>
        private void ImportResults()
        {
            // The source's Result folder is created even when there are no legacy results, so
            // ProcessFileStructure always finds it.
            string resultDir = Path.Combine(_directorySource, "Result");
            if (!Directory.Exists(resultDir))
            {
                Directory.CreateDirectory(resultDir);
            }

            if (Directory.Exists(this._directoryResults))
            {
                // Each subfolder of the legacy results folder is one target, named after its last
                // path segment.
                string[] targets = Directory.GetDirectories(this._directoryResults);
                foreach (string target in targets)
                {
                    string targetName = target.Split(Path.DirectorySeparatorChar).Last();
                    var files = target.GetResultFiles();
                    foreach (string file in files)
                    {
                        // A target's folder under Result is created only once it has a file to
                        // copy.
                        string targetResult = Path.Combine(resultDir, targetName);
                        if (!Directory.Exists(targetResult))
                        {
                            Directory.CreateDirectory(targetResult);
                        }

                        FileInfo infos = new FileInfo(file);
                        // The row records the file's creation time on disk as its date, with null
                        // passed as the first argument.
                        _commands.ResultAdd(null, targetName, Path.GetFileName(file), infos.CreationTime);

                        // Copy, not move: the legacy results folder keeps its files, and an
                        // existing copy is overwritten.
                        File.Copy(file, Path.Combine(targetResult, Path.GetFileName(file)), true);
                    }
                }
            }
        }

        /// <summary>
        /// Imports sources settings such as filters and sites
        /// </summary>
        private void ImportSourceSettings()
        {
            string settingsFile = Path.Combine(_directorySource, ".datas", "settings.dat");
            // Both collections are reset here, so they exist even when settings.dat is absent and
            // the later steps see them empty.
            this._filters = new List<string>();
            this._mapSites = new Dictionary<Guid, long>();

            if (File.Exists(settingsFile))
            {
                // Filters and sites both come from this one legacy settings file.
                DeprecatedSourceSettings infos = DeprecatedSourceSettings.Load(settingsFile);

                if (infos.Filters != null)
                {
                    foreach (var filter in infos.Filters)
                    {
                        // Filters lacking a code or a name are skipped and never reach _filters.
                        if (!string.IsNullOrWhiteSpace(filter.Code) && !string.IsNullOrWhiteSpace(filter.Name))
                        {
                            // The filter row is written before its code is kept, so _filters holds
                            // only codes stored in the database.
                            _commands.FilterAdd(filter.Code, filter.Name);
                            this._filters.Add(filter.Code);
                        }
                    }
                }

                if (infos.Sites != null)
                {
                    foreach (var site in infos.Sites)
                    {
                        // Sites need a name and both coordinates; a skipped site leaves the nights
                        // pointing to it without a site.
                        if (site.Latitude.HasValue && site.Longitude.HasValue && !string.IsNullOrWhiteSpace(site.Name))
                        {
                            var newSite = _commands.SiteAdd(site.Name, site.Description, site.Latitude.Value, site.Longitude.Value);
                            // Add throws if the legacy settings list the same site ID twice.
                            _mapSites.Add(site.ID, newSite.ID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Process the file structure to match new structure format on next opening
        /// </summary>
        private void ProcessFileStructure()
        {
            // Each frame folder is reorganized only if it exists; Result always exists after
            // ImportResults.
            string biasDir = Path.Combine(_directorySource, "Bias");
            if (Directory.Exists(biasDir))
            {
                this.ProcessFileStructureBias(biasDir);
            }

            string darkDir = Path.Combine(_directorySource, "Dark");
            if (Directory.Exists(darkDir))
            {
                this.ProcessFileStructureDark(darkDir);
            }

            string flatDir = Path.Combine(_directorySource, "Flat");
            if (Directory.Exists(flatDir))
            {
                this.ProcessFileStructureFlat(flatDir);
            }

            string lightDir = Path.Combine(_directorySource, "Light");
            if (Directory.Exists(lightDir))
            {
                this.ProcessFileStructureLight(lightDir);
            }

            string resultDir = Path.Combine(_directorySource, "Result");
            if (Directory.Exists(resultDir))
            {
                this.ProcessFileStructureResult(resultDir);
            }
        }

        /// <summary>
        /// Process the file structure of bias
        /// </summary>
        /// <param name="biasDir">Where the previous bias directory is located</param>
        private void ProcessFileStructureBias(string biasDir)
        {
            // The subfolder list is taken before any new folder is created, so the year folders
            // made below are not revisited in this loop.
            string[] biasYears = Directory.GetDirectories(biasDir);
            foreach (string biasYear in biasYears)
            {
                DateTime curDate;
                // Only subfolders named yyyy-MM-dd are moved; any other subfolder is left as it
                // is.
                if (DateTime.TryParseExact(
                    biasYear.Substring(biasYear.LastIndexOf(Path.DirectorySeparatorChar) + 1),
                    "yyyy-MM-dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out curDate
                ))
                {
                    // Example: Bias\2021-03-14 becomes Bias\2021\2021-03-14, with each file placed
                    // in a further folder named after its night ID.
                    string targetDir = Path.Combine(biasDir, curDate.Year.ToString());
                    if (!Directory.Exists(targetDir))
                    {
                        Directory.CreateDirectory(targetDir);
                    }

                    string nightDir = Path.Combine(targetDir, curDate.ToString("yyyy-MM-dd"));
                    if (!Directory.Exists(nightDir))
                    {
                        Directory.CreateDirectory(nightDir);
                    }

                    List<string> biases = biasYear.GetAstroFiles();
                    foreach (string bias in biases)
                    {
                        // The night ID comes from the bias row written during import, looked up by
                        // file name alone.
                        var infos = _commands.FileBiasDetailAllByFile(Path.GetFileName(bias), null);
                        string biasNightDir = Path.Combine(nightDir, infos.NightID.ToString());
                        if(!Directory.Exists(biasNightDir))
                        {
                            Directory.CreateDirectory(biasNightDir);
                        }

                        // A file already at the destination is overwritten.
                        File.Move(bias, Path.Combine(biasNightDir, Path.GetFileName(bias)), true);
                    }

                    // The dated folder is deleted along with anything left in it, including files
                    // GetAstroFiles did not return.
                    Directory.Delete(biasYear, true);
                }
            }
        }

        /// <summary>
        /// Process the file structure of dark
        /// </summary>
        /// <param name="darkDir">Where the previous dark directory is located</param>
        private void ProcessFileStructureDark(string darkDir)
        {
            // The subfolder list is taken before new year folders are created, as for biases.
            string[] darkYears = Directory.GetDirectories(darkDir);
            foreach (string darkYear in darkYears)
            {
                DateTime curDate;
                if (DateTime.TryParseExact(
                    darkYear.Substring(darkYear.LastIndexOf(Path.DirectorySeparatorChar) + 1),
                    "yyyy-MM-dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out curDate
                ))
                {
                    string targetDir = Path.Combine(darkDir, curDate.Year.ToString());
                    if (!Directory.Exists(targetDir))
                    {
                        Directory.CreateDirectory(targetDir);
                    }

                    string nightDir = Path.Combine(targetDir, curDate.ToString("yyyy-MM-dd"));
                    if (!Directory.Exists(nightDir))
                    {
                        Directory.CreateDirectory(nightDir);
                    }

                    List<string> darks = darkYear.GetAstroFiles();
                    foreach (string dark in darks)
                    {
                        // Same layout as biases, Dark\yyyy\yyyy-MM-dd\<night ID>, with the night
                        // ID taken from the dark row found by file name.
                        var infos = _commands.FileDarkDetailAllByFile(Path.GetFileName(dark), null);
                        string darkTargetDir = Path.Combine(nightDir, infos.NightID.ToString());
                        if (!Directory.Exists(darkTargetDir))
                        {
                            Directory.CreateDirectory(darkTargetDir);
                        }

                        File.Move(dark, Path.Combine(darkTargetDir, Path.GetFileName(dark)), true);
                    }

                    // Removes the legacy dated folder and anything not moved out of it.
                    Directory.Delete(darkYear, true);
                }
            }
        }

        /// <summary>
        /// Process the file structure of flat
        /// </summary>
        /// <param name="flatDir">Where the previous flat directory is located</param>
        private void ProcessFileStructureFlat(string flatDir)
        {
            // The subfolder list is taken before new year folders are created, as for biases.
            string[] flatYears = Directory.GetDirectories(flatDir);
            foreach (string flatYear in flatYears)
            {
                DateTime curDate;
                if (DateTime.TryParseExact(
                    flatYear.Substring(flatYear.LastIndexOf(Path.DirectorySeparatorChar) + 1),
                    "yyyy-MM-dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out curDate
                ))
                {
                    string targetDir = Path.Combine(flatDir, curDate.Year.ToString());
                    if (!Directory.Exists(targetDir))
                    {
                        Directory.CreateDirectory(targetDir);
                    }

                    string nightDir = Path.Combine(targetDir, curDate.ToString("yyyy-MM-dd"));
                    if (!Directory.Exists(nightDir))
                    {
                        Directory.CreateDirectory(nightDir);
                    }

                    List<string> flats = flatYear.GetAstroFiles();
                    foreach (string flat in flats)
                    {
                        // Same layout as biases, with the night ID taken from the flat row found
                        // by file name.
                        var infos = _commands.FileFlatDetailAllByFile(Path.GetFileName(flat), null);
                        string flatTargetDir = Path.Combine(nightDir, infos.NightID.ToString());
                        if (!Directory.Exists(flatTargetDir))
                        {
                            Directory.CreateDirectory(flatTargetDir);
                        }

                        File.Move(flat, Path.Combine(flatTargetDir, Path.GetFileName(flat)), true);
                    }

                    // Removes the legacy dated folder and anything not moved out of it.
                    Directory.Delete(flatYear, true);
                }
            }
        }

        /// <summary>
        /// Process the file structure of lights
        /// </summary>
        /// <param name="lightDir">Where the previous light directory is located</param>
        private void ProcessFileStructureLight(string lightDir)
        {
            // Each subfolder of Light is one target, named after its last path segment.
            string[] lightTargets = Directory.GetDirectories(lightDir);
            foreach (string lightTarget in lightTargets)
            {
                // The target's new home is the referential's light directory for its name, joined
                // to the source root, rather than a folder under Light.
                string systemDir = MainViewModel.Instance.Referential.Commands.GetSystemDirectory(lightTarget.Substring(lightTarget.LastIndexOf(Path.DirectorySeparatorChar) + 1), ReferentialManager.TargetDirectories.Light);
                string targetDirPath = Path.Combine(_directorySource, systemDir);
                if (!Directory.Exists(targetDirPath))
                {
                    Directory.CreateDirectory(targetDirPath);
                }

                // Each dated folder inside the target is handled like the bias folders, but under
                // the target's new home.
                string[] lightYears = Directory.GetDirectories(lightTarget);
                foreach (string lightYear in lightYears)
                {
                    DateTime curDate;
                    if (DateTime.TryParseExact(
                        lightYear.Substring(lightYear.LastIndexOf(Path.DirectorySeparatorChar) + 1),
                        "yyyy-MM-dd",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out curDate
                    ))
                    {
                        // A dated folder becomes <target home>\yyyy\yyyy-MM-dd.
                        string yearPath = Path.Combine(targetDirPath, curDate.Year.ToString());
                        if (!Directory.Exists(yearPath))
                        {
                            Directory.CreateDirectory(yearPath);
                        }

                        string nightPath = Path.Combine(yearPath, curDate.ToString("yyyy-MM-dd"));
                        if (!Directory.Exists(nightPath))
                        {
                            Directory.CreateDirectory(nightPath);
                        }


                        // single files
                        List<string> lights = lightYear.GetAstroFiles();
                        foreach (string light in lights)
                        {
                            var infos = _commands.FileLightDetailAllByFile(Path.GetFileName(light), null, null);

                            // Single frames go into a folder named after the night ID of their
                            // target, read from the light row found by file name.
                            string targetNightDir = Path.Combine(nightPath, infos.Target.NightID.ToString());
                            if(!Directory.Exists(targetNightDir))
                            {
                                Directory.CreateDirectory(targetNightDir);
                            }

                            // A file already at the destination is overwritten.
                            File.Move(light, Path.Combine(targetNightDir, Path.GetFileName(light)), true);
                        }

                        // panels
                        string[] panels = Directory.GetDirectories(lightYear);
                        // Panel subfolders of the dated folder hold mosaic frames.
                        foreach (string panel in panels)
                        {
                            string[] panelAxis = panel.Substring(panel.LastIndexOf(Path.DirectorySeparatorChar) + 1).Split('-');
                            if (panelAxis.Length == 2 && int.TryParse(panelAxis[0], out int posX) && int.TryParse(panelAxis[1], out int posY))
                            {
                                // Rebuilding the name from the parsed numbers normalizes it, so a
                                // folder "03-02" becomes "3-2".
                                string newName = $"{posX}-{posY}";
                                List<string> lightsPan = panel.GetAstroFiles();
                                foreach (string light in lightsPan)
                                {
                                    var infos = _commands.FileMosaicDetailAllByFile(Path.GetFileName(light), null, null);
                                    // Panel frames go one level deeper, into <night ID>\X-Y, with
                                    // the night ID read from the mosaic row.
                                    string targetNightDir = Path.Combine(nightPath, infos.Target.NightID.ToString(), newName);
                                    if (!Directory.Exists(targetNightDir))
                                    {
                                        Directory.CreateDirectory(targetNightDir);
                                    }

                                    // A file already at the destination is overwritten.
                                    File.Move(light, Path.Combine(targetNightDir, Path.GetFileName(light)), true);
                                }
                            }
                        }
                    }
                }
                // The whole legacy target folder is deleted once its dated folders are handled,
                // including folders whose names did not parse and anything not moved.
                Directory.Delete(lightTarget, true);
            }
        }

        /// <summary>
        /// Process the file structure of resuts
        /// </summary>
        /// <param name="resultDir">Where the previous results directory is located</param>
        private void ProcessFileStructureResult(string resultDir)
        {
            // Each subfolder of Result is one target, filled by ImportResults.
            string[] resultTargets = Directory.GetDirectories(resultDir);
            foreach (string resultTarget in resultTargets)
            {
                // Result files go to the referential's result directory for the target name,
                // joined to the source root.
                string systemDir = MainViewModel.Instance.Referential.Commands.GetSystemDirectory(resultTarget.Substring(resultTarget.LastIndexOf(Path.DirectorySeparatorChar) + 1), ReferentialManager.TargetDirectories.Result);
                string targetDirPath = Path.Combine(_directorySource, systemDir);
                if (!Directory.Exists(targetDirPath))
                {
                    Directory.CreateDirectory(targetDirPath);
                }

                var files = resultTarget.GetResultFiles();
                foreach (string file in files)
                {
                    // A file of the same name already there is overwritten.
                    File.Move(file, Path.Combine(targetDirPath, Path.GetFileName(file)), true);
                }

                // The target's folder under Result is deleted once its result files are moved,
                // along with anything else left inside.
                Directory.Delete(resultTarget, true);
            }
            
        }

        /// <summary>
        /// Process save to repatriate results and some files if sources are configured to AutoSave
        /// </summary>
        private void ProcessSaveData()
        {
            // The sync runs only when auto save is on and the save folder already exists;
            // otherwise nothing happens.
            if (MainViewModel.Instance.Settings.AutoSave && Directory.Exists(MainViewModel.Instance.Settings.PathSave))
            {
                SyncEngine engine = new SyncEngine();
                // Syncs from the astro path setting to the save path; an exception here propagates
                // out of Start after all imports and moves are done.
                engine.EstimateAndSync(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Settings.PathSave, true);
            }
        }

        #endregion
    }
}
