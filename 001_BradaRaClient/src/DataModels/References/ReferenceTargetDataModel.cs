/*
 * Presents a target reference record read-only for lists and the image viewer. It holds child
 * wrappers for the record's catalog, constellation and type and, when the record counts at least
 * one source, the last result recorded for it. The constructor builds these links once. Image
 * prefers that result's image, then the record's image file under the root path, then a default.
 * GetData writes the children back into the record, OnDispose releases the children and the
 * result, and Delete and Print refuse by throwing.
 */
namespace BradaRa.Client.DataModels.References
{
    #region using

    using BradaRa.Client.DataModels.Sources;
    using BradaRa.Client.ViewModels;
    using BradaRa.Client.ViewModels.Core;
    using BradaRa.Common;
    using System;
    using System.IO;
    using System.Threading.Tasks;

    #endregion

    public sealed class ReferenceTargetDataModel : BaseDataModel<Common.ReferentialData.DataRefTarget>, IImageViewer
    {
        #region Variables

        private bool _isSelected;
        private ReferenceCatalogDataModel _catalog;
        private ReferenceConstellationDataModel _constellation;
        private ReferenceTypeDataModel _type;
        /// <summary>
        /// Latest result for this target, loaded in the constructor only when NbSources is above
        /// zero. It supplies Image and is never written back by GetData.
        /// </summary>
        private SourceResultDataModel _source;

        #endregion

        #region Properties

        public string Caldwell
        {
            get { return _data.Caldwell; }
        }

        public ReferenceCatalogDataModel Catalog
        {
            get => _catalog;
        }

        public ReferenceConstellationDataModel Constellation
        { 
            get { return _constellation; }
        }

        public double? Declination
        {
            get { return _data.Declination; }
        }

        public long? Distance
        {
            get { return _data.Distance; }
        }

        /// <summary>
        /// Only the file-name part of the stored image path, so "dir/pic.jpg" gives "pic.jpg".
        /// </summary>
        public string File
        {
            get { return Path.GetFileName(_data.Image); }
        }

        /// <summary>
        /// True when the record counts one or more sources, the same condition under which the
        /// constructor loads _source.
        /// </summary>
        public bool HaveSource
        { 
            get { return _data.NbSources > 0; } 
        }

        public string IC
        {
            get { return _data.IC; }
        }

        public string ID
        {
            get { return _data.ID; }
        }
        
        public Uri Image
        {
            get
            {
                // A loaded result takes priority over the reference image, even when the reference
                // image file exists.
                if (_source != null)
                {
                    return _source.Image;
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(_data.Image) == false)
                    {
                        // The stored image path is combined with MasterViewModel.RootPath. If the
                        // stored path is absolute, Path.Combine returns it in place of the root.
                        string path = Path.Combine(MasterViewModel.RootPath, _data.Image);
                        if (System.IO.File.Exists(path) == true)
                        {
                            return new Uri(path);
                        }
                    }
                    // Reached when there is no result, no image path, or no file at the combined
                    // path.
                    return Constants.IMAGE_DEFAULT;
                }
            }
        }

        /// <summary>
        /// IsDelete and IsPrintable report to viewers that these actions are not offered; Delete
        /// and Print throw if they are called anyway.
        /// </summary>
        public bool IsDelete { get { return false; }}

        public bool IsPrintable { get { return false; } }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public double? Magnitude
        {
            get { return _data.Magnitude; }
        }

        public double? MagnitudeB
        {
            get { return _data.MagnitudeB; }
        }

        public double? MagnitudeH
        {
            get { return _data.MagnitudeH; }
        }

        public double? MagnitudeJ
        {
            get { return _data.MagnitudeJ; }
        }

        public double? MagnitudeK
        {
            get { return _data.MagnitudeK; }
        }

        public double? MagnitudeSurface
        {
            get { return _data.MagnitudeSurface; }
        }

        public string Messier
        {
            get { return _data.Messier; }
        }

        public string Name
        {
            get { return _data.Name; }
        }

        /// <summary>
        /// Uses VirtualName when it has text, otherwise the ID. For the catalog whose ID is 2,
        /// every dash becomes a slash, so ID "A-12" with no VirtualName gives "A/12".
        /// </summary>
        public string NameShort
        {
            get
            {
                string text = _data.ID;
                if (string.IsNullOrWhiteSpace(_data.VirtualName) == false)
                {
                    text = _data.VirtualName;
                }
                if (_catalog?.ID == 2)
                {
                    text = text.Replace("-", "/");
                }
                return text;
            }
        }

        public long NbSource
        {
            get { return _data.NbSources; }
        }

        public string NGC
        {
            get { return _data.NGC; }
        }

        public double? RightAssencion
        {
            get { return _data.RightAssencion; }
        }

        public string SH2
        {
            get { return _data.SH2; }
        }

        /// <summary>
        /// Returns this instance, giving the same Target path that SourceResultDataModel exposes.
        /// </summary>
        public ReferenceTargetDataModel Target
        {
            get { return this; }
        }

        public ReferenceTypeDataModel Type
        {
            get { return _type; }
        }
        #endregion

        #region Constructors

        public ReferenceTargetDataModel(Common.ReferentialData.DataRefTarget data) : base(data)
        {
            _isSelected = true;
            _source = null;
            if (data.Catalog != null) { _catalog = new ReferenceCatalogDataModel(data.Catalog); }
            if (data.Constellation != null) { _constellation = new ReferenceConstellationDataModel(data.Constellation); }
            if (data.Type != null) { _type = new ReferenceTypeDataModel(data.Type); }
            if (data.NbSources > 0)
            {
                // Queries the last result for this target ID through the source commands at
                // construction time, so each target with sources makes one call.
                _source = new SourceResultDataModel(MainViewModel.Instance.Source.Commands.ResultLast(data.ID));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Throws NotImplementedException with a message that a reference cannot be deleted; no
        /// task is ever returned.
        /// </summary>
        public Task<bool> Delete()
        {
            throw new NotImplementedException("On ne peux pas supprimer une référence.");
        }

        /// <summary>
        /// Uses the same clear-then-set pattern as the constellation wrapper: each link and its ID
        /// are reset, then filled from the child if one exists.
        /// </summary>
        public override Common.ReferentialData.DataRefTarget GetData()
        {
            _data.Catalog = null;
            _data.CatalogID = null;
            if (_catalog != null) { _data.Catalog = _catalog.GetData(); _data.CatalogID = _catalog.ID; }
            _data.Constellation = null;
            _data.ConstellationID = null;
            if (_constellation != null) { _data.Constellation = _constellation.GetData(); _data.ConstellationID = _constellation.ID; }
            _data.Type = null;
            _data.TypeID = null;
            if (_type != null) { _data.Type = _type.GetData(); _data.TypeID = _type.ID; }
            return _data;
        }

        public void Print()
        {
            throw new NotImplementedException("On ne peux pas imprimer une référence.");
        }

        /// <summary>
        /// Disposes the loaded result as well as the three children.
        /// </summary>
        protected override void OnDispose()
        {
            if (_catalog != null)
            {
                _catalog.Dispose();
                _catalog = null;
            }
            if (_constellation != null)
            {
                _constellation.Dispose();
                _constellation = null;
            }
            if (_type != null)
            {
                _type.Dispose();
                _type = null;
            }
            if (_source != null)
            {
                _source.Dispose();
                _source = null;
            }
        }

        #endregion
    }
}
