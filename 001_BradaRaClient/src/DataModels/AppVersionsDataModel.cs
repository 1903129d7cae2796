/*
 * Wraps the persisted version record, one string per component (database, each media catalog,
 * general media and updater), behind bindable properties. Every setter that sees a real change
 * stores the value, raises a change notification and rewrites the whole record to Versions.dat
 * under the application root, so each update is persisted at once.
 */
using System.IO;
using System.Runtime.Serialization;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;

namespace BradaRa.Client.DataModels
{
    public sealed class AppVersionsDataModel : BaseDataModel<AppVersions>
    {
        #region Properties

        /// <summary>
        /// Strings are compared by value, so assigning an equal string, even a different instance,
        /// neither notifies nor saves.
        /// </summary>
        public string Database
        {
            get { return _data.Database; }
            set
            {
                if (_data.Database != value)
                {
                    _data.Database = value;
                    OnPropertyChanged(nameof(Database));
                    Save();
                }
            }
        }

        public string MediaCaldwell
        {
            get { return _data.MediaCaldwell; }
            set
            {
                if (_data.MediaCaldwell != value)
                {
                    _data.MediaCaldwell = value;
                    OnPropertyChanged(nameof(MediaCaldwell));
                    Save();
                }
            }
        }

        public string MediaGeneral
        {
            get { return _data.MediaGeneral; }
            set
            {
                if (_data.MediaGeneral != value)
                {
                    _data.MediaGeneral = value;
                    OnPropertyChanged(nameof(MediaGeneral));
                    Save();
                }
            }
        }

        public string MediaIC
        {
            get { return _data.MediaIC; }
            set
            {
                if (_data.MediaIC != value)
                {
                    _data.MediaIC = value;
                    OnPropertyChanged(nameof(MediaIC));
                    Save();
                }
            }
        }

        public string MediaNGC
        {
            get { return _data.MediaNGC; }
            set
            {
                if (_data.MediaNGC != value)
                {
                    _data.MediaNGC = value;
                    OnPropertyChanged(nameof(MediaNGC));
                    Save();
                }
            }
        }

        public string MediaSH2
        {
            get { return _data.MediaSH2; }
            set
            {
                if (_data.MediaSH2 != value)
                {
                    _data.MediaSH2 = value;
                    OnPropertyChanged(nameof(MediaSH2));
                    Save();
                }
            }
        }

        [DataMember]
        public string Updater
        {
            get { return _data.Updater; }
            set
            {
                if (_data.Updater != value)
                {
                    _data.Updater = value;
                    OnPropertyChanged(nameof(Updater));
                    Save();
                }
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Only hands the record to the base class; unlike the settings model, no default values
        /// are filled in.
        /// </summary>
        public AppVersionsDataModel(AppVersions data) : base(data)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Writes to Datas/Versions.dat under MasterViewModel.RootPath; because each setter calls
        /// it, updating several components rewrites the file once per changed property.
        /// </summary>
        public void Save()
        {
            // Mise à jour des données
            string path = Path.Combine(MasterViewModel.RootPath, "Datas", @"Versions.dat");
            _data.Save(path);
        }

        #endregion Methods
    }
}
