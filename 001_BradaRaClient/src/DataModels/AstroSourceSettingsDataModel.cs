/*
 * Wraps the source settings model and exposes its filters and observation sites as observable
 * collections of wrapper objects. Those collections are built once, in the constructor. GetData
 * copies the current collection contents back into the wrapped model, and Save writes that result
 * to .datas/settings.dat under the global astro path. When auto-save is on, Save also writes a
 * copy under the save path.
 */
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;

using System.Collections.ObjectModel;
using System.IO;

namespace BradaRa.Client.DataModels {
    /// <summary>
    /// Représente les paramètres de la source d'astrophoto
    /// </summary>
    public sealed class AstroSourceSettingsDataModel : BaseDataModel<AstroSourceSettings> {
        /// <summary>
        /// Only getters are exposed, so callers edit the items in place or add and remove them;
        /// GetData picks up those changes.
        /// </summary>
        private ObservableCollection<AstroFilterDataModel> _filters;
        private ObservableCollection<ObservationSiteDataModel> _sites;

        /// <summary>
        /// Collection de filtres
        /// </summary>
        public ObservableCollection<AstroFilterDataModel> Filters {
            get { return _filters; }
        }

        /// <summary>
        /// Collection de sites d'observation
        /// </summary>
        public ObservableCollection<ObservationSiteDataModel> Sites {
            get { return _sites; }
        }

        /// <summary>
        /// Creer une instance de <see cref="AstroSourceSettingsDataModel" />
        /// </summary>
        /// <param name="data">paramètres de la source</param>
        public AstroSourceSettingsDataModel(AstroSourceSettings data) : base(data) {
            _filters = new ObservableCollection<AstroFilterDataModel>();

            // A null list in the loaded settings gives an empty collection, so later code never
            // sees null here.
            if (data.Filters != null) {
                foreach (TelescopeFilter filter in data.Filters) {
                    _filters.Add(new AstroFilterDataModel(filter));
                }
            }

            _sites = new ObservableCollection<ObservationSiteDataModel>();

            if (data.Sites != null) {
                foreach (ObservationSite site in data.Sites) {
                    _sites.Add(new ObservationSiteDataModel(site));
                }
            }
        }


        /// <summary>
        /// Sauvegarder les paramètres de la source
        /// </summary>
        public void Save() {
            // creer le repertoire si necessaire
            if (!Directory.Exists(Path.Combine(MainViewModel.Instance.Settings.PathAstro, ".datas"))) {
                DirectoryInfo di = Directory.CreateDirectory(Path.Combine(MainViewModel.Instance.Settings.PathAstro, ".datas"));
                di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }

            // This writes the same .datas/settings.dat that InitializeSource reads when loading a
            // source folder.
            this.GetData().Save(Path.Combine(MainViewModel.Instance.Settings.PathAstro, ".datas", "settings.dat"));

            // As with night data, the copy is written only when PathSave already exists.
            if (MainViewModel.Instance.Settings.AutoSave && Directory.Exists(MainViewModel.Instance.Settings.PathSave)) {
                // creer le repertoire si necessaire
                if (!Directory.Exists(Path.Combine(MainViewModel.Instance.Settings.PathSave, ".datas"))) {
                    DirectoryInfo di = Directory.CreateDirectory(Path.Combine(MainViewModel.Instance.Settings.PathSave, ".datas"));
                    di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                }

                this.GetData().Save(Path.Combine(MainViewModel.Instance.Settings.PathSave, ".datas", "settings.dat"));
            }
        }

        /// <summary>
        /// Récupérer les données fraiches
        /// </summary>
        /// <returns><see cref="AstroSourceSettings" /></returns>
        public override AstroSourceSettings GetData() {
            // The lists are replaced on each call, so removed items disappear from the model. The
            // same wrapped object is changed in place and returned.
            _data.Filters = new System.Collections.Generic.List<TelescopeFilter>();

            foreach (AstroFilterDataModel filter in _filters) {
                _data.Filters.Add(filter.GetData());
            }

            _data.Sites = new System.Collections.Generic.List<ObservationSite>();

            foreach (ObservationSiteDataModel site in _sites) {
                _data.Sites.Add(site.GetData());
            }

            return _data;
        }
    }
}
