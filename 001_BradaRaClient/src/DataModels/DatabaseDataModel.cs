/*
 * Wraps an astronomy database transfer object and exposes its constellations and catalogs as
 * sorted lists of data models. Both lists start empty and are filled only by Initialize, so
 * callers must run it before reading Catalogs or Constellations.
 */
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;
using BradaRa.Common.Database;

namespace BradaRa.Client.DataModels
{
    public sealed class DatabaseDataModel : BaseDataModel<AstroDatabaseDTO>
    {
        private readonly List<CatalogDataModel> _catalogs;
        private readonly List<ConstellationDataModel> _constellations;

        public List<CatalogDataModel> Catalogs
        {
            get { return _catalogs; }
        }

        public List<ConstellationDataModel> Constellations
        {
            get { return _constellations; }
        }

        public string Version
        {
            get { return _data.Version; }
        }

        public DatabaseDataModel(AstroDatabaseDTO data) : base(data)
        {
            _catalogs=new List<CatalogDataModel>();
            _constellations=new List<ConstellationDataModel>();
        }

        /// <summary>
        /// Appends one model per DTO and then sorts each list using the models' own ordering. It
        /// does not clear the lists first, so a second call adds a duplicate set.
        /// </summary>
        public void Initialize()
        {
            foreach (AstroConstellationDTO constellation in _data.Constellations)
            {
                this._constellations.Add(new ConstellationDataModel(constellation));
            }
            this._constellations.Sort();

            foreach (AstroCatalogDTO catalog in _data.Catalogs)
            {
                _catalogs.Add(new CatalogDataModel(catalog));
            }
            _catalogs.Sort();
        }
    }
}
