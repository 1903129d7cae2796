/*
 * Groups result models under one catalog for the gallery view. The constructor wraps the
 * referential catalog and starts with an empty, expanded group. Callers fill Items, and CompareTo
 * orders groups by catalog ID so a list of groups can be sorted. Disposing the group also disposes
 * the catalog wrapper and every result it still holds.
 */
using BradaRa.Client.DataModels.References;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;
using System;
using System.Collections.Generic;

namespace BradaRa.Client.DataModels
{
    public sealed class GalleryCatalogDataModel : BaseDataModel, IComparable<GalleryCatalogDataModel>
    {
        #region Membres privés

        private bool _isExpanded;
        private ReferenceCatalogDataModel _catalog;
        /// <summary>
        /// Readonly, so the list instance never changes, though its contents are filled and cleared
        /// from outside through Items.
        /// </summary>
        private readonly List<SourceResultDataModel> _items;

        #endregion

        #region Propriétés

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

        public List<SourceResultDataModel> Items
        {
            get { return _items; }
        }

        #endregion

        #region Constructeurs 

        public GalleryCatalogDataModel(DataRefCatalog catalog)
        {
            // Groups open expanded by default.
            _isExpanded = true;
            _catalog = new ReferenceCatalogDataModel(catalog);
            _items = new List<SourceResultDataModel>();
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// The group owns its items: each is disposed here, not just removed. The list is then
        /// emptied, and the catalog reference is dropped so later disposal calls skip it.
        /// </summary>
        protected override void OnDispose()
        {
            if (_catalog != null) 
            {
                _catalog.Dispose();
                _catalog = null;
            }

            if (_items != null)
            {
                foreach (var item in _items)
                    item.Dispose();

                _items.Clear();
            }
        }

        #endregion

        #region Méthodes - IComparable

        /// <summary>
        /// Orders by the catalog's ID only, so two groups for the same catalog compare as equal.
        /// Other must not be null, because its Catalog is read without a check.
        /// </summary>
        public int CompareTo(GalleryCatalogDataModel other)
        {
            return this.Catalog.ID.CompareTo(other.Catalog.ID);
        }

        #endregion
    }
}
