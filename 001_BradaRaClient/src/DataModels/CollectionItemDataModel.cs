using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;

using System;
using System.Collections.Generic;
using System.Linq;

using SDPath = System.IO.Path;

namespace BradaRa.Client.DataModels {
    /// <summary>
    /// Représente un élément de collection
    /// </summary>
    public sealed class CollectionItemDataModel : BaseDataModel, IComparable<CollectionItemDataModel>, IFilter {
        private Boolean _isCaptured;
        private Uri _source;
        private CatalogTargetDataModel _definition;

        /// <summary>
        /// Définition de l'objet
        /// </summary>
        public CatalogTargetDataModel Definition { get { return _definition; } }

        /// <summary>
        /// Vrai si la cible a déjà été capturé
        /// </summary>
        public Boolean IsCaptured { get { return _isCaptured; } }

        /// <summary>
        /// Opacité de l'element
        /// </summary>
        public Double Opacity { get { return (this.IsCaptured == false) ? 0.3 : 1.0; } }

        /// <summary>
        /// Image de l'objet
        /// </summary>
        public Uri Source { get { return _source; } }

        /// <summary>
        /// Instancier <see cref="CollectionItemDataModel"/>
        /// </summary>
        /// <param name="definition">Définition de l'objet</param>
        public CollectionItemDataModel(CatalogTargetDataModel definition) {
            _definition = definition;
            _isCaptured = false;

            // Captures are matched on SystemName. The first matching result supplies the image;
            // otherwise the catalog image is used.
            List<GalleryItemDataModel> items = MainViewModel.Instance.Results.Where(p => p.Definition.SystemName == definition.SystemName).ToList();

            // si l'utilisateur a deja capturé cette cible
            _isCaptured = items.Count > 0;

            if (items.Count > 0) {
                _source = items[0].Source;
            } else {
                _source = _definition.Image;
            }
        }

        /// <summary>
        /// Compare 2 <see cref="CollectionItemDataModel"/>
        /// </summary>
        /// <param name="other">instance de comparaison</param>
        /// <returns>Vrai si equivallence</returns>
        public Int32 CompareTo(CollectionItemDataModel other) {
            // Ordering is delegated to the definitions, which both need a parent catalog.
            return this.Definition.CompareTo(other.Definition);
        }

        /// <summary>
        /// Compare 2 instance de <see cref="IFilter" />
        /// </summary>
        /// <param name="other">instance de comparaison</param>
        /// <returns>Vrai si equivalent</returns>
        public Int32 CompareTo(IFilter other) {
            // IFilter items sort the same way, through their definitions.
            return this.Definition.CompareTo(other.Definition);
        }
    }
}
