/*
 * Groups image viewers under one reference catalog for display in a collection, starting expanded.
 * Instances sort by catalog ID through CompareTo, and disposing one disposes the catalog wrapper
 * and every image viewer it holds.
 */
using System;
using BradaRa.Client.DataModels.References;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;

namespace BradaRa.Client.DataModels
{
    /// <summary>
    /// Catalog list which contain images
    /// </summary>
    public sealed class CollectionCatalogDataModel : BaseDataModel, IComparable<CollectionCatalogDataModel>
    {
        #region Fields

        private bool _isExpanded;
        private ReferenceCatalogDataModel _catalog;
        /// <summary>
        /// The list reference never changes; callers fill it through Items, and OnDispose disposes
        /// every viewer in it.
        /// </summary>
        private readonly System.Collections.Generic.List<IImageViewer> _items;

        #endregion Fields

        #region Properties

        public ReferenceCatalogDataModel Catalog
        {
            get { return _catalog; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public System.Collections.Generic.List<IImageViewer> Items
        {
            get { return _items; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Builds its own ReferenceCatalogDataModel from the raw catalog record, which is why
        /// OnDispose disposes that wrapper.
        /// </summary>
        public CollectionCatalogDataModel(DataRefCatalog catalog)
        {
            _isExpanded = true;
            _catalog = new ReferenceCatalogDataModel(catalog);
            _items = new System.Collections.Generic.List<IImageViewer>();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The item list is emptied but kept, while the catalog reference is set to null, so
        /// Catalog returns null after disposal.
        /// </summary>
        protected override void OnDispose()
        {
            // Objets supprimés
            if (_catalog != null)
            {
                _catalog.Dispose();
                _catalog = null;
            }

            // Nettoyage de la liste
            if (_items != null)
            {
                foreach (var item in _items)
                {
                    item.Dispose();
                }
                _items.Clear();
            }
        }

        #endregion Methods

        #region IComparable<CollectionCatalogDataModel>

        /// <summary>
        /// Orders by catalog ID ascending, so ID 3 comes before ID 7; it reads other.Catalog, so
        /// neither instance may have been disposed.
        /// </summary>
        public int CompareTo(CollectionCatalogDataModel other)
        {
            return Catalog.ID.CompareTo(other.Catalog.ID);
        }

        #endregion IComparable<CollectionCatalogDataModel>
    }
}
