/*
 * Builds a chart entry from a chart file path, taking a constellation code from the file name and
 * matching it against the main database's constellations. A match gives a user-catalog target for
 * that constellation; no match gives a general fallback target. The constructor also checks for a
 * print version of the chart beside the file. Subclasses fix the magnitude passed to the base
 * constructor, and ordering uses the definition's SortName and then that magnitude.
 */
using System.IO;
using System.Linq;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.Database;

namespace BradaRa.Client.DataModels
{
    public abstract class MapTargetGAGDataModel : BaseDataModel<string>, IComparable<MapTargetGAGDataModel>, IFilter
    {
        private bool _printable;
        private string _realcode;
        private Uri _printSource;
        private CatalogTargetDataModel _definition;

        public CatalogTargetDataModel Definition
        {
            get { return _definition; }
        }

        public bool IsCaptured
        {
            get { return false; }
        }

        public bool Printable
        {
            get { return _printable; }
        }

        public Uri PrintSource
        {
            get { return _printSource; }
        }

        public MapTargetGAGDataModel(string data, double? magnitude):base(data)
        {
            int index = 0;
            // The code is the file name without extension, and anything past three characters must
            // parse as an integer or the constructor throws. For example, ABC2 gives index 2 and
            // code ABC, while ABC keeps its code with index 0.
            _realcode=Path.GetFileNameWithoutExtension(data);

            // Traitement spécial pour les codes avec index
            if (_realcode.Length>3 && !int.TryParse(_realcode.Substring(3), out index))
            {
                throw new Exception("Code constellation avec index invalide : "+data);
            }

            if(index>0)
            {
                _realcode=_realcode.Substring(0, 3);
            }

            // The main database constellations must already be loaded. With no match, the entry
            // falls back to a general target without a constellation or magnitude.
            ConstellationDataModel cst = MainViewModel.Instance.Database.Constellations.Where(p => p.Code==this._realcode).FirstOrDefault();

            if(cst!=null)
            {
                AstroTargetDTO target = new AstroTargetDTO();
                target.ConstellationCode=cst.Code;
                target.Name=cst.Label;
                target.SystemName=cst.Code;
                target.Catalog=TargetCatalogs.User;

                _definition=new CatalogTargetDataModel(data, target, cst, magnitude);
            }
            else
            {
                AstroTargetDTO target = new AstroTargetDTO();
                target.ConstellationCode=null;
                target.Name="Général";
                target.SystemName="_All";
                target.Catalog=TargetCatalogs.User;

                _definition=new CatalogTargetDataModel(data, target);
            }

            // Variable pour récupérer la version "Print" si elle existe
            string printFilename = Path.Combine(Path.GetDirectoryName(data), Path.GetFileNameWithoutExtension(data)+"_Print"+Path.GetExtension(data));

            // The print file sits in the same folder with _Print before the extension, so ABC2.png
            // gives ABC2_Print.png. PrintSource stays null when that file is absent, and the
            // absolute Uri requires data to be an absolute path.
            _printable=File.Exists(printFilename);

            if(_printable)
            {
                _printSource=new Uri(printFilename, UriKind.Absolute);
            }
        }

        /// <summary>
        /// Entries with equal SortName are ordered by magnitude, so a magnitude 9 chart sorts
        /// before a magnitude 12 chart of the same target. Both definitions must carry a magnitude
        /// for that case.
        /// </summary>
        public int CompareTo(MapTargetGAGDataModel? other)
        {
            if(_definition.SortName==other.Definition.SortName)
            {
                return _definition.Magnitude.Value.CompareTo(other.Definition.Magnitude.Value);
            }

            return _definition.SortName.CompareTo(other.Definition.SortName);
        }

        public int CompareTo(IFilter? other)
        {
            if(_definition.SortName==other.Definition.SortName)
            {
                return _definition.Magnitude.Value.CompareTo(other.Definition.Magnitude.Value);
            }

            return _definition.SortName.CompareTo(other.Definition.SortName);
        }
    }

    /// <summary>
    /// Passes the same magnitude, 11, as the Mag11 variant.
    /// </summary>
    public sealed class MapTargetGAGGlobalDataModel : MapTargetGAGDataModel
    {
        public MapTargetGAGGlobalDataModel(string data):base(data, 11)
        {
        }
    }

    public sealed class MapTargetGAGMag11DataModel : MapTargetGAGDataModel
    {
        public MapTargetGAGMag11DataModel(string data):base(data, 11)
        {
        }
    }

    public class MapTargetGAGMag12DataModel : MapTargetGAGDataModel
    {
        public MapTargetGAGMag12DataModel(string data):base(data, 12)
        {
        }
    }

    public sealed class MapTargetGAGMag9DataModel : MapTargetGAGDataModel
    {
        public MapTargetGAGMag9DataModel(string data):base(data, 9)
        {
        }
    }
}
