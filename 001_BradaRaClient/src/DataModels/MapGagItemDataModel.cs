/*
 * Represents one GAG map image for the image viewer. It exposes the image path as a Uri and takes
 * its display name either from the caller or from a constellation looked up by the first three
 * characters of the file name. Printing uses a "_Print.jpg" sibling when one exists and the
 * displayed image otherwise. Maps cannot be deleted, and File returns the parent category's title
 * rather than a file name.
 */
using BradaRa.Client.DataModels.References;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;
using System;
using System.IO;
using System.Threading.Tasks;

namespace BradaRa.Client.DataModels
{
    public sealed class MapGagItemDataModel : BaseDataModel<string>, IImageViewer, IDisposable
    {
        #region Membres privés

        public string _name;
        public string _printFile;
        public MapGagCategoryDataModel _parent;
        public ReferenceConstellationDataModel _constallation;

        #endregion

        #region Propriétés

        public ReferenceConstellationDataModel Constellation
        {
            get { return _constallation; }
        }

        public string File 
        {
            get { return _parent.Title; }
        }

        public Uri Image 
        { 
            get { return new Uri(_data); } 
        }

        public bool IsDelete
        {
            get { return false; }
        }

        public bool IsPrintable
        {
            get { return true; }
        }

        public ReferenceTargetDataModel Target
        {
            get { return null; }
        }

        public string Name
        {
            get { return _name; }
        }

        #endregion

        #region Constructeurs

        public MapGagItemDataModel(string data, MapGagCategoryDataModel parent, string name = null)
            : base(data)
        {
            _constallation = null;
            _parent = parent;

            // For a map named AbcXyz.jpg, the print file is AbcXyz_Print.jpg in the same folder,
            // falling back to AbcXyz.jpg itself if that file is absent.
            _printFile = Path.Combine(Path.GetDirectoryName(data),
                Path.GetFileNameWithoutExtension(data) + "_Print.jpg");
            if (!System.IO.File.Exists(_printFile))
                _printFile = data;

            if (string.IsNullOrWhiteSpace(name))
            {
                // The first three characters of the file name, without its extension, are the key
                // for the constellation lookup, so "AbcXyz.jpg" gives "Abc". A file name shorter
                // than three characters makes Substring throw.
                var constellation = MainViewModel.Instance.Source.Commands.ReferentialConstellationSelect(Path.GetFileNameWithoutExtension(data).Substring(0, 3));
                _constallation = new ReferenceConstellationDataModel(constellation);
                _name = _constallation.Label;
            }
            else
                _name = name;
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// IsDelete reports false for these maps, and this call throws rather than returning a
        /// task.
        /// </summary>
        public Task<bool> Delete()
        {
            throw new NotImplementedException("Une carte GAG ne peut pas être supprimée.");
        }

        public void Print()
        {
            try
            {
                if (!IsPrintable)
                    return;
                // The parent category's title is passed along with the image chosen in the
                // constructor.
                MainViewModel.Instance.Print(new Uri(_printFile, UriKind.RelativeOrAbsolute), _parent.Title);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion

    }
}
