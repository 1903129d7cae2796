/*
 * Holds the licence of the running client and answers rights checks. The full set of valid
 * licences comes from an embedded resource, and the user's own credentials sit in a local
 * Licence.bal under the Datas folder of the client root. Loading or registering a licence matches
 * the local email and key against the embedded list and copies the rights from the matching entry.
 * Only email and key are written to the local file, so rights are always rebuilt from the embedded
 * list.
 */
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;
using BradaRa.Common.Licencing;
using System;
using System.IO;
using System.Reflection;

namespace BradaRa.Client.DataModels
{
    public sealed class LicenceManagerDataModel : BaseDataModel
    {
        #region Membres privés

        private bool _dataDownloaded;
        private LicenceUserDataModel _licence;

        #endregion

        #region Propriétés

        public bool DataDownloaded
        {
            get { return _dataDownloaded; }
            set
            {
                if (_dataDownloaded != value)
                {
                    _dataDownloaded = value;
                    OnPropertyChanged(nameof(DataDownloaded));
                }
            }
        }

        public bool HaveLicence
        {
            get { return _licence != null; }
        }

        public LicenceUserDataModel Licence
        {
            get { return _licence; }
            set
            {
                if (_licence != value)
                {
                    _licence = value;
                    OnPropertyChanged(nameof(Licence));
                    OnPropertyChanged(nameof(HaveLicence));
                }
            }
        }

        #endregion

        #region Constructeurs 

        public LicenceManagerDataModel()
        {
            _dataDownloaded = false;
            LoadLocalLicence();
        }

        #endregion

        #region Méthodes 

        /// <summary>
        /// With no licence every right is denied. AstroAll stands for every right; otherwise the
        /// exact right must appear in the licence's rights.
        /// </summary>
        public bool CheckRight(BradaRaRights right) 
        {
            if (_licence == null)
                return false;
            if (_licence.Rights.Contains(BradaRaRights.AstroAll))
                return true;
            return _licence.Rights.Contains(right);
        }

        /// <summary>
        /// Returns false, leaving the current licence untouched, when no embedded entry matches
        /// both email and key exactly. On a match, the credentials are saved locally and become the
        /// active licence.
        /// </summary>
        public bool SetLicence(string email, string key) 
        {
            var temp = GetGlobalLicence();
            LicenceUser? licence_user = null;
            foreach (var item in temp.Licences)
            {
                if (item.Email == email && item.Licence == key)
                {
                    licence_user = item;
                    break;
                }
            }
            if (licence_user == null)
                return false;
            var local = new LicenceFile();
            local.Licences.Add(new LicenceUser());
            local.Licences[0].Email = email;
            local.Licences[0].Licence = key;
            // The file is saved before Rights is filled in, so the stored entry carries only email
            // and key.
            local.Save(Path.Combine(MasterViewModel.RootPath, "Datas", "Licence.bal"));
            // The rights are copied into a new list, so changes to the active licence's rights do
            // not touch the embedded entry.
            local.Licences[0].Rights = new System.Collections.Generic.List<BradaRaRights>(licence_user.Rights);
            Licence = new LicenceUserDataModel(local.Licences[0]);
            return true;
        }

        /// <summary>
        /// Reads the licence list embedded in the client assembly on every call. If no resource by
        /// that name exists, GetManifestResourceStream returns null and the StreamReader
        /// constructor throws.
        /// </summary>
        public LicenceFile GetGlobalLicence() 
        {
            var asm = Assembly.GetExecutingAssembly();
            using (var stm = asm.GetManifestResourceStream("BradaRa.Client.Assets.Datas.Licences.bal"))
            {
                using (var rd = new StreamReader(stm))
                {
                    return LicenceFile.Load(rd);
                }
            }
        }

        /// <summary>
        /// Licence is cleared first, so any early return below leaves the manager unlicensed and
        /// HaveLicence false.
        /// </summary>
        public void LoadLocalLicence()
        {
            Licence = null;
            // charge les données du fichier de licences local
            var path = Path.Combine(MasterViewModel.RootPath, "Datas", "Licence.bal");
            if (!File.Exists(path))
                return;
            var local = LicenceFile.Load(path);
            if (local == null)
                return;
            // Only a file with exactly one entry is accepted; zero or several entries count as no
            // licence.
            if (local.Licences.Count != 1)
                return;

            // Récupère les droits de la licence
            var global = GetGlobalLicence();
            LicenceUser? licence_user = null;
            foreach (var item in global.Licences)
            {
                if (item.Email == local.Licences[0].Email && item.Licence == local.Licences[0].Licence)
                {
                    licence_user = item;
                    break;
                }
            }

            if (licence_user == null)
                return;

            local.Licences[0].Rights = new System.Collections.Generic.List<BradaRaRights>(licence_user.Rights);
            Licence = new LicenceUserDataModel(local.Licences[0]);
        }

        #endregion
    }
}
