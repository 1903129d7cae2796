using BradaRa.Common;
using BradaRa.Common.Database;
using BradaRa.Client.ViewModels.Core;

using System;
using System.Collections.Generic;
using System.Linq;

namespace BradaRa.Client.DataModels {
    /// <summary>
    /// Catalogue des objets astrophysique
    /// </summary>
    public sealed class CatalogDataModel : BaseDataModel<AstroCatalogDTO>, IComparable<CatalogDataModel> {
        private Uri _imageSource;
        private readonly List<CatalogTargetDataModel> _targets;
        /// <summary>
        /// Image source du catalogue
        /// </summary>
        public Uri Image { get { return _imageSource; } }
        /// <summary>
        /// Nom du catalogue
        /// </summary>
        public String Name { get { return _data.Name; } }
        /// <summary>
        /// Ordre d'affichage dans les catalogues
        /// </summary>
        public Int32 Order { get { return _data.Order; } }
        /// <summary>
        /// Cibles astrophysique contenues dans le catalogue
        /// </summary>
        public List<CatalogTargetDataModel> Targets { get { return _targets; } }
        /// <summary>
        /// Type de catalogue de cibles
        /// </summary>
        public TargetCatalogs Type { get { return _data.Type; } }

        /// <summary>
        /// Creer une instance de <see cref="CatalogDataModel" />
        /// </summary>
        /// <param name="data">modele de données</param>
        public CatalogDataModel(AstroCatalogDTO data) : base(data) {
            _imageSource = new Uri("pack://application:,,," + _data.Image, UriKind.RelativeOrAbsolute);

            _targets = new List<CatalogTargetDataModel>();

            foreach (AstroTargetDTO t in data.Objects) {
                _targets.Add(new CatalogTargetDataModel(t, this));
            }

            // All targets share this catalog as parent, so this sort effectively orders them by
            // SortName.
            _targets.Sort();
        }

        /// <summary>
        /// Comparer 2 catalogues
        /// </summary>
        /// <param name="other">second catalogue</param>
        /// <returns>valeur d'ordre</returns>
        public Int32 CompareTo(CatalogDataModel other) {
            // Catalogs are ordered only by Order. Equal Order values compare as equal.
            return _data.Order.CompareTo(other.Order);
        }
    }
}
