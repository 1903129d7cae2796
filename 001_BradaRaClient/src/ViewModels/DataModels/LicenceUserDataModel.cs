using System.Collections.Generic;
using System.Collections.ObjectModel;

using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.Licencing;

namespace BradaRa.Client.ViewModels.DataModels
{
    /// <summary>
    /// Représente le modèle de donnée pour l'utilisateur d'une licence.
    /// </summary>
    public sealed class LicenceUserDataModel : BaseDataModel<LicenceUser>
    {
        #region Champs privés...
        /// <summary>
        /// Editable copy of the rights. It is written back into _data only when GetData is called.
        /// </summary>
        private ObservableCollection<BradaRaRights> _rights;        //Les droits de l'utilisateur sur cette instance.
        #endregion

        #region Propriétés d'interfaces...
        /// <summary>
        /// Obtient ou définie l'adresse email de l'utilisateur lié à cette instance.
        /// </summary>
        public string Email
        {
            get { return _data.Email; }
            set
            {
                if (_data.Email != value)
                {
                    _data.Email = value;
                    OnPropertyChanged("Email");
                }
            }
        }

        /// <summary>
        /// Obtient ou définie le numéro de licence.
        /// </summary>
        public string Licence
        {
            get { return _data.Licence; }
            set
            {
                if (_data.Licence != value)
                {
                    _data.Licence = value;
                    OnPropertyChanged("Licence");
                }
            }
        }

        /// <summary>
        /// Obtient les droits de l'utilisateur sur cette instance.
        /// </summary>
        public ObservableCollection<BradaRaRights> Rights
        { get { return _rights; } }
        #endregion

        #region Constructeur...
        /// <summary>
        /// Constructeur de la classe <see cref="LicenceUserDataModel"/>.
        /// </summary>
        /// <param name="data">Les données pour l'utilisateur de la licence en cours.</param>
        public LicenceUserDataModel(LicenceUser data) : base(data)
        {
            // A null rights list on the incoming data becomes an empty collection, so Rights is
            // never null for bindings.
            if (_data.Rights != null)
                _rights = new ObservableCollection<BradaRaRights>(_data.Rights);
            else
                _rights = new ObservableCollection<BradaRaRights>();
        }
        #endregion

        #region Redéfinitions...
        /// <summary>
        /// Replaces _data.Rights with a fresh list built from the observable collection. Edits made
        /// in the UI reach the LicenceUser only through this call.
        /// </summary>
        public override LicenceUser GetData()
        {
            //Liste des droits.
            _data.Rights = new List<BradaRaRights>();
            foreach (BradaRaRights right in _rights)
            {
                _data.Rights.Add(right);
            }

            return _data;
        }
        #endregion
    }
}
