/*
 * Wraps one LicenceUser for binding. Email and Licence read and write the wrapped data directly.
 * Rights is copied into an observable collection the UI can change, and GetData writes that
 * collection back into the data.
 */
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.Licencing;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BradaRa.Client.DataModels
{
    public sealed class LicenceUserDataModel : BaseDataModel<LicenceUser>
    {
        #region Membres privés

        private ObservableCollection<BradaRaRights> _rights;

        #endregion

        #region Propriétés

        public string Email
        {
            get { return _data.Email; }
            set 
            {
                if (_data.Email != value) 
                {
                    _data.Email = value;
                    OnPropertyChanged(nameof(Email));
                }
            }
        }

        public string Licence
        {
            get { return _data.Licence; }
            set 
            {
                if (_data.Licence != value) 
                {
                    _data.Licence = value;
                    OnPropertyChanged(nameof(Licence));
                }
            }
        }

        public ObservableCollection<BradaRaRights> Rights
        {
            get { return _rights; }
        }

        #endregion

        #region Constructeurs 

        public LicenceUserDataModel(LicenceUser data)
            : base(data)
        {
            // A null rights list on the data becomes an empty collection, so Rights is never null.
            if (_data.Rights != null)
                _rights = new ObservableCollection<BradaRaRights>(_data.Rights);
            else
                _rights = new ObservableCollection<BradaRaRights>();
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Builds a fresh list from the collection on each call, so the data's Rights reflects
        /// current edits, removals included.
        /// </summary>
        public override LicenceUser GetData()
        {
            _data.Rights = new List<BradaRaRights>();
            foreach (var item in _rights)
            {
                _data.Rights.Add(item);
            }
            return _data;
        }

        #endregion
    }
}
