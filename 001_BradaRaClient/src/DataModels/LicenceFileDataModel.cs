/*
 * Wraps a LicenceFile for editing. Each LicenceUser entry gets its own LicenceUserDataModel in an
 * observable collection the UI can bind and change. GetData rebuilds the file's licence list from
 * that collection, so adds, removes and per-user edits reach the returned LicenceFile.
 */
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.Licencing;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BradaRa.Client.DataModels
{
    public sealed class LicenceFileDataModel : BaseDataModel<LicenceFile>
    {
        #region Membres privés

        private string _filename;
        private ObservableCollection<LicenceUserDataModel> _licences;

        #endregion

        #region Propriétés

        public string Filename
        {
            get { return _filename; }
            set 
            {
                if (_filename != value) 
                {
                    _filename = value;
                    OnPropertyChanged(nameof(Filename));
                }
            }
        }

        public ObservableCollection<LicenceUserDataModel> Licences
        {
            get { return _licences; }
        }

        #endregion

        #region Constructeurs 

        /// <summary>
        /// A null Licences list on the data yields an empty collection, not an error.
        /// </summary>
        public LicenceFileDataModel(LicenceFile data, string filename = null)
            : base(data)
        {
            _filename = filename;
            _licences = new ObservableCollection<LicenceUserDataModel>();
            if (_data.Licences != null) 
            {
                foreach (var item in _data.Licences) 
                {
                    _licences.Add(new LicenceUserDataModel(item));
                }
            }
            // The field already holds filename here, so this assignment finds no change and raises
            // no notification.
            Filename = filename;
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// The list is replaced, not appended to, so entries removed from the collection disappear
        /// from the data. Each entry is taken from the wrapper's own GetData, which syncs its
        /// rights first.
        /// </summary>
        public override LicenceFile GetData()
        {
            _data.Licences = new List<LicenceUser>();
            foreach (var item in _licences)
            {
                _data.Licences.Add(item.GetData());
            }
            return _data;
        }

        #endregion
    }
}
