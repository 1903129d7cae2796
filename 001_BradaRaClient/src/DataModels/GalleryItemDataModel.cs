/*
 * Represents a captured image, identified by its Uri, together with its catalog target definition
 * and file name. IsCaptured is always true, and both comparisons order items by their Definition,
 * so any IFilter sorts against a gallery item by the same key.
 */
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class GalleryItemDataModel : BaseDataModel<Uri>, IComparable<GalleryItemDataModel>, IFilter
    {
        private string _filename;
        private CatalogTargetDataModel _definition;

        public CatalogTargetDataModel Definition
        {
            get { return _definition; }
        }

        public string Filename
        {
            get { return _filename; }
        }

        public bool IsCaptured
        {
            get { return true; }
        }

        public Uri Source
        {
            get { return _data; }
        }

        public GalleryItemDataModel(Uri data, CatalogTargetDataModel definition, string filename) : base(data)
        {
            _definition=definition;
            _filename=filename;
        }

        public int CompareTo(GalleryItemDataModel? other)
        {
            return Definition.CompareTo(other.Definition);
        }

        public int CompareTo(IFilter? other)
        {
            return Definition.CompareTo(other.Definition);
        }
    }
}
