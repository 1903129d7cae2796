/*
 * Represents one target directory and links it to the catalog entry named by the directory's last
 * path segment. It also links the gallery results recorded for that entry. The constructor looks
 * up the definition through MainViewModel.Instance. It fills Results only when a definition is
 * found and results display is turned on in the settings. Sorting, whether as a target or as a
 * filter, follows the catalog definition's own ordering.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BradaRa.Client.DataModels {
    public sealed class TargetDataModel : BaseDataModel<String>, IComparable<TargetDataModel>, IFilter, IComparable<IFilter> {
        private Boolean _isSelected;

        private readonly CatalogTargetDataModel _definition;
        private ObservableCollection<GalleryItemDataModel> _results;
        private readonly ObservableCollection<NightShotDataModel> _nights;

        public CatalogTargetDataModel Definition {
            get { return _definition; }
        }

        public String DirectorySource {
            get { return _data; }
        }

        public Boolean HaveResults {
            get {
                if(_results == null) {
                    return false;
                }

                return _results.Count > 0;
            }
        }

        public Boolean IsCaptured {
            get { return _results != null && _results.Count > 0; }
        }

        public Boolean IsSelected {
            get { return _isSelected; }
            set {
                if (_isSelected != value) {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public ObservableCollection<NightShotDataModel> Nights {
            get { return _nights; }
        }

        public ObservableCollection<GalleryItemDataModel> Results {
            get { return _results; }
        }

        public TargetDataModel(String data) : base(data) {
            // The catalog key is the text after the last backslash, so C:\Astro\M31 gives M31.
            // With no backslash, LastIndexOf returns -1 and the whole string is used.
            _definition = MainViewModel.Instance.FindTarget(data.Substring(data.LastIndexOf('\\') + 1));
            _results = new ObservableCollection<GalleryItemDataModel>();
            _nights = new ObservableCollection<NightShotDataModel>();

            if (_definition != null) {
                LoadResults();
            }
        }

        /// <summary>
        /// Both comparisons call Definition.CompareTo, so a target needs a catalog definition
        /// before it can be sorted.
        /// </summary>
        public Int32 CompareTo(TargetDataModel other) {
            return Definition.CompareTo(other.Definition);
        }

        public Int32 CompareTo(IFilter other) {
            return Definition.CompareTo(other.Definition);
        }

        private void LoadResults() {
            if(MainViewModel.Instance.Settings.ShowResults == false) {
                return;
            }

            // Keeps the shared results whose Definition is this target's definition, then replaces
            // the empty collection created in the constructor.
            var list = MainViewModel.Instance.Results.Where(p => p.Definition == _definition).ToList();

            _results = new ObservableCollection<GalleryItemDataModel>(list);
        }
    }
}
