/*
 * Loads and saves the state of one astrophotography source folder. InitializeSource reads the
 * source settings, then walks the Bias, Dark, Flat and Light subfolders and fills the calibration
 * and target lists from the night folders it finds. ExistFile searches those lists by file name,
 * so it needs InitializeSource to have run first: until then the lists are null.
 * CreateOrSaveNightInfo writes a night's information under the global astro path. When auto-save
 * is on, it writes a second copy under the global save path.
 */
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BradaRa.Client.DataModels {
    /// <summary>
    /// Représente la source astro actuellement dans l'application
    /// </summary>
    public sealed class AstroSourceDataModel : BaseDataModel<String> {
        /// <summary>
        /// Holds only targets that kept at least one night after the scan; targets with no usable
        /// night are dropped.
        /// </summary>
        private List<TargetDataModel> _targets;
        private List<NightShotDataModel> _biases;
        private List<NightShotDataModel> _darks;
        private List<NightShotDataModel> _flats;
        private List<NightInfoDataModel> _nightInfos;
        private AstroSourceSettingsDataModel _settings;



        /// <summary>
        /// Nuits de bias
        /// </summary>
        public List<NightShotDataModel> Biases {
            get { return _biases; }
            set {
                // The check is by reference, so only a new list instance raises the notification.
                // Items added to the current list raise nothing.
                if (_biases != value) {
                    _biases = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nuits de dark
        /// </summary>
        public List<NightShotDataModel> Darks {
            get { return _darks; }
            set {
                if (_darks != value) {
                    _darks = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nuits de flat
        /// </summary>
        public List<NightShotDataModel> Flats {
            get { return _flats; }
            set {
                if (_flats != value) {
                    _flats = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nuits d'observation
        /// </summary>
        public List<NightInfoDataModel> NightInfos {
            get { return _nightInfos; }
            set {
                if (_nightInfos != value) {
                    _nightInfos = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Paramètres
        /// </summary>
        public AstroSourceSettingsDataModel Settings {
            get { return _settings; }
            set {
                if (_settings != value) {
                    _settings = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Nuits de lights
        /// </summary>
        public List<TargetDataModel> Targets {
            get { return _targets; }
            set {
                if (_targets != value) {
                    _targets = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Creer une instance de <see cref="AstroSourceDataModel" />
        /// </summary>
        /// <param name="data">Chemin vers les cibles</param>
        public AstroSourceDataModel(String data) : base(data) {
        }

        /// <summary>
        /// Creer ou met a jour les informations d'une nuit d'observation
        /// </summary>
        /// <param name="infos">informations d'une nuit d'observation</param>
        public void CreateOrSaveNightInfo(NightInfo infos) {
            // The root is the global PathAstro setting, not this instance's _data folder.
            String path = Path.Combine(MainViewModel.Instance.Settings.PathAstro, ".datas", ".nights");

            if (!Directory.Exists(path)) {
                DirectoryInfo di = Directory.CreateDirectory(path);
                // The folder is marked hidden only when it is created here; the attributes of a
                // folder that already exists are left as they are.
                di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }

            if (!Directory.Exists(Path.Combine(path, infos.Date.Year.ToString()))) {
                DirectoryInfo di = Directory.CreateDirectory(Path.Combine(path, infos.Date.Year.ToString()));
                di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }

            // The "yyyyMMdd" format gives eight digits, so a night is saved as
            // <year>/night_<yyyyMMdd>.dat. Saving a second time for the same date targets the same
            // file.
            infos.Save(Path.Combine(path, infos.Date.Year.ToString(), $"night_{infos.Date.ToString("yyyyMMdd")}.dat"));

            // The backup root itself is never created; if PathSave is missing, the copy is skipped
            // without notice.
            if (MainViewModel.Instance.Settings.AutoSave && Directory.Exists(MainViewModel.Instance.Settings.PathSave)) {
                path = Path.Combine(MainViewModel.Instance.Settings.PathSave, ".datas", ".nights");

                if (!Directory.Exists(path)) {
                    DirectoryInfo di = Directory.CreateDirectory(path);
                    di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                }

                if (!Directory.Exists(Path.Combine(path, infos.Date.Year.ToString()))) {
                    DirectoryInfo di = Directory.CreateDirectory(Path.Combine(path, infos.Date.Year.ToString()));
                    di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                }

                infos.Save(Path.Combine(path, infos.Date.Year.ToString(), $"night_{infos.Date.ToString("yyyyMMdd")}.dat"));
            }
        }

        /// <summary>
        /// Returns true as soon as a match turns up, checking biases, then darks, flats and target
        /// nights in that order.
        /// </summary>
        public Boolean ExistFile(String file) {
            // Lower-casing, trimming and removing the directory and extension make the match
            // ignore case and extension. For example, "C:\x\IMG_01.FIT" matches a stored
            // "img_01.cr2".
            file = Path.GetFileNameWithoutExtension(file.ToLower().Trim());

            // recherche dans les bias
            if((from e in (from p in Biases
                                        from f in p.Files
                                        select new { p, f })
                          where Path.GetFileNameWithoutExtension(e.f.Filename.ToLower().Trim()) == file
                          select e.f).FirstOrDefault() != null) {
                return true;
            }

            // recherche dans les darks
            if((from e in (from p in Darks
                                        from f in p.Files
                                        select new { p, f })
                          where Path.GetFileNameWithoutExtension(e.f.Filename.ToLower().Trim()) == file
                          select e.f).FirstOrDefault() != null) {
                return true;
            }

            // recherche dans les flats
            if((from e in (from p in Flats
                                        from f in p.Files
                                        select new { p, f })
                          where Path.GetFileNameWithoutExtension(e.f.Filename.ToLower().Trim()) == file
                          select e.f).FirstOrDefault() != null) {
                return true;
            }

            // recherche dans les cibles
            if((from e in (from t in Targets
                                        from p in t.Nights
                                        from f in p.Files
                                        select new { t, p, f })
                          where Path.GetFileNameWithoutExtension(e.f.Filename.ToLower().Trim()) == file
                          select e.f).FirstOrDefault() != null) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Initialiser la source
        /// </summary>
        public void InitializeSource() {
            try {
                // Falls back to default settings when the path is blank or the file is absent.
                // Writing the field directly raises no Settings change notification.
                if (!String.IsNullOrWhiteSpace(_data) && File.Exists(Path.Combine(_data, ".datas", "settings.dat"))) {
                    _settings = new AstroSourceSettingsDataModel(AstroSourceSettings.Load(Path.Combine(_data, ".datas", "settings.dat")));
                } else {
                    _settings = new AstroSourceSettingsDataModel(new AstroSourceSettings());
                }

                // Setting the lists through the properties notifies listeners with fresh empty
                // lists. The scan below adds through the fields, so those additions raise no
                // notification.
                Targets = new List<TargetDataModel>();
                Biases = new List<NightShotDataModel>();
                Darks = new List<NightShotDataModel>();
                Flats = new List<NightShotDataModel>();
                NightInfos = new List<NightInfoDataModel>();

                // A blank source path stops here, which leaves empty lists and default settings.
                if (String.IsNullOrWhiteSpace(_data))
                    return;

                String path_bias = Path.Combine(_data, "Bias");
                String path_dark = Path.Combine(_data, "Dark");
                String path_flat = Path.Combine(_data, "Flat");
                String path_light = Path.Combine(_data, "Light");

                // The four category folders are created if missing, so the GetDirectories calls
                // below do not fail on a new source.
                if (!Directory.Exists(path_bias))
                    Directory.CreateDirectory(path_bias);

                if (!Directory.Exists(path_dark))
                    Directory.CreateDirectory(path_dark);

                if (!Directory.Exists(path_flat))
                    Directory.CreateDirectory(path_flat);

                if (!Directory.Exists(path_light))
                    Directory.CreateDirectory(path_light);

                // scan des targets
                List<String> rejetcs = new List<String>();

                // Each subfolder of Light is treated as one target, and its subfolders as nights.
                foreach (String target in Directory.GetDirectories(path_light)) {
                    TargetDataModel t_data = new TargetDataModel(target);

                    if (t_data.Definition == null) {
                        // The folder name is taken after the last backslash, so this relies on
                        // Windows path separators.
                        rejetcs.Add(target.Substring(target.LastIndexOf('\\') + 1));
                        continue;
                    }

                    foreach (String night in Directory.GetDirectories(target)) {
                        DateTime date;

                        // Night folders whose name does not parse as a date are skipped without
                        // being reported. The parse follows the current culture.
                        if (!DateTime.TryParse(night.Substring(night.LastIndexOf('\\') + 1), out date))
                            continue;

                        NightShotDataModel ns_data = new NightShotDataModel(night, date);

                        // A light night is kept when it has either files or mosaics; calibration
                        // nights below need files.
                        if (ns_data.Files.Count > 0 || ns_data.Mosaics.Count > 0) {
                            t_data.Nights.Add(ns_data);
                        }
                    }

                    // A target with a valid definition but no kept night is dropped without being
                    // added to the rejects.
                    if (t_data.Nights.Count > 0) {
                        _targets.Add(t_data);
                    }
                }

                // scan des bias
                foreach (String night in Directory.GetDirectories(path_bias)) {
                    DateTime date;

                    if (!DateTime.TryParse(night.Substring(night.LastIndexOf('\\') + 1), out date))
                        continue;

                    NightShotDataModel ns_data = new NightShotDataModel(night, date);

                    if (ns_data.Files.Count > 0) {
                        _biases.Add(ns_data);
                    }
                }

                // scan des darks
                foreach (String night in Directory.GetDirectories(path_dark)) {
                    DateTime date;

                    if (!DateTime.TryParse(night.Substring(night.LastIndexOf('\\') + 1), out date))
                        continue;

                    NightShotDataModel ns_data = new NightShotDataModel(night, date);

                    if (ns_data.Files.Count > 0) {
                        _darks.Add(ns_data);
                    }
                }

                // scan des flats
                foreach (String night in Directory.GetDirectories(path_flat)) {
                    DateTime date;

                    if (!DateTime.TryParse(night.Substring(night.LastIndexOf('\\') + 1), out date))
                        continue;

                    NightShotDataModel ns_data = new NightShotDataModel(night, date);

                    if (ns_data.Files.Count > 0) {
                        _flats.Add(ns_data);
                    }
                }

                // Each list is sorted with its element type's own comparison after the scan is
                // complete.
                _targets.Sort();
                _biases.Sort();
                _darks.Sort();
                _flats.Sort();

                // Only targets with no definition are reported; their folder names are shown in
                // one popup opened through the UI dispatcher.
                if (rejetcs.Count > 0) {
                    CoreMVVM.SafeUIDispatch(() => {
                        MainViewModel.Instance.PopupOpen<RejectPopupViewModel>(rejetcs);
                    });
                }
            } catch (Exception ex) {
                // Any failure ends the scan early and shows the error. The lists keep whatever was
                // added before the failure.
                CoreMVVM.ShowError(ex);
            }
        }
    }
}
