using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;
using BradaRa.Common.Database;

using System;
using System.Linq;


using SysIO = System.IO;

namespace BradaRa.Client.DataModels {
    /// <summary>
    /// Cible d'un catalogue d'objet
    /// </summary>
    public sealed class CatalogTargetDataModel : BaseDataModel<AstroTargetDTO>, IComparable<CatalogTargetDataModel> {
        private CatalogDataModel _parent;
        private ConstellationDataModel _constellation;
        private readonly Boolean _isDuplication;
        private readonly String _sortName;
        private readonly Uri _imageSource;

        /// <summary>
        /// Identifiant Caldwell
        /// </summary>
        public String Caldwell { get { return _data.Caldwell; } }

        /// <summary>
        /// Catalogue de l'objet
        /// </summary>
        public TargetCatalogs? Catalog { get { return _data.Catalog; } }

        /// <summary>
        /// Constellation associé à l'objet
        /// </summary>
        public ConstellationDataModel Constellation { get { return _constellation; } }

        /// <summary>
        /// Declinaison de l'objet
        /// </summary>
        public String Dec { get { return _data.Dec; } }

        /// <summary>
        /// Distance de l'objet
        /// </summary>
        public Int32? Distance { get { return _data.Distance; } }

        /// <summary>
        /// Indentifiant IC
        /// </summary>
        public String IC { get { return _data.IC; } }

        /// <summary>
        /// Image associé à l'objet
        /// </summary>
        public Uri Image { get { return _imageSource; } }

        /// <summary>
        /// Vrai si l'objet est un doublon/alias d'un autre objet
        /// </summary>
        public Boolean IsDuplication { get { return _isDuplication; } }

        /// <summary>
        /// Nom de l'objet
        /// </summary>
        public String Name { get { return _data.Name; } }

        /// <summary>
        /// Nom unique de l'objet
        /// </summary>
        public String NameSingle {
            // Returns the id for the object's own catalog. Any other or null catalog falls back to
            // Name.
            get {
                if (_data.Catalog == TargetCatalogs.Messier) {
                    return _data.Messier;
                }

                if (_data.Catalog == TargetCatalogs.NGC) {
                    return _data.NGC;
                }

                if (_data.Catalog == TargetCatalogs.Caldwell) {
                    return _data.Caldwell;
                }

                if (_data.Catalog == TargetCatalogs.IC) {
                    return _data.IC;
                }

                return _data.Name;
            }
        }

        /// <summary>
        /// NGC Catalog target id
        /// </summary>
        public String? NGC { get { return _data.NGC; } }

        /// <summary>
        /// Magnitude de l'objet
        /// </summary>
        public Double? Magnitude { get { return _data.Magnitude; } }

        /// <summary>
        /// Magnitude B de l'objet
        /// </summary>
        public Double? MagnitudeB { get { return _data.MagnitudeB; } }
        
        /// <summary>
        /// Magnitude J de l'objet
        /// </summary>
        public Double? MagnitudeJ { get { return _data.MagnitudeJ; } }

        /// <summary>
        /// Magnitude H de l'objet
        /// </summary>
        public Double? MagnitudeH { get { return _data.MagnitudeH; } }

        /// <summary>
        /// Magnitude K de l'objet
        /// </summary>
        public Double? MagnitudeK { get { return _data.MagnitudeK; } }

        /// <summary>
        /// Identifiant Messier
        /// </summary>
        public String Messier { get { return _data.Messier; } }

        /// <summary>
        /// Catalogue parent
        /// </summary>
        public CatalogDataModel Parent { get { return _parent; } }

        /// <summary>
        /// Right Ascencion de l'objet
        /// </summary>
        public String RA { get { return _data.RA; } }

        /// <summary>
        /// Identifiant SH2
        /// </summary>
        public String SH2 { get { return _data.SH2; } }

        /// <summary>
        /// Nom de classement dans les catalogues
        /// </summary>
        public String SortName { get { return _sortName; } }

        /// <summary>
        /// Luminosité de surface
        /// </summary>
        public Double? SurfaceBrightness { get { return _data.SurfaceBrightness; } }

        /// <summary>
        /// Nom de l'objet selon la nomenclature du catalogue
        /// </summary>
        public String SystemName { get { return _data.SystemName; } }

        /// <summary>
        /// Type de la cible
        /// </summary>
        public TargetTypes? Type { get { return _data.Type; } }

        /// <summary>
        /// Instancier une catalogue target 
        /// </summary>
        /// <param name="data">définition d'une cible</param>
        /// <param name="parent">catalogue parent</param>
        public CatalogTargetDataModel(AstroTargetDTO data, CatalogDataModel parent) : base(data) {
            _parent = parent;
            _isDuplication = false;
            // SortName depends only on the DTO. It throws if the catalog id is not prefix, digits,
            // then optional letters.
            _sortName = this.GetSortName();
            // Constellation codes are matched case-insensitively. A null ConstellationCode leaves
            // Constellation null.
            _constellation = MainViewModel.Instance.Database.Constellations.Where(p => p.Code.ToLower() == _data.ConstellationCode?.ToLower()).FirstOrDefault();

            // An entry is flagged as an alias when its catalog id differs from SystemName. Messier
            // entries are never flagged.
            switch (data.Catalog) {
                case TargetCatalogs.NGC:
                    _isDuplication = data.NGC != data.SystemName;
                    break;

                case TargetCatalogs.IC:
                    _isDuplication = data.IC != data.SystemName;
                    break;

                case TargetCatalogs.Caldwell:
                    _isDuplication = data.Caldwell != data.SystemName;
                    break;

                default:
                    break;
            }

            // Plain concatenation, so Image must begin with a separator. A missing file falls back
            // to the default image.
            String path = MasterViewModel.RootPath + _data.Image;

            if (SysIO.File.Exists(path)) {
                _imageSource = new Uri(path, UriKind.Absolute);
            } else {
                _imageSource = Constants.IMAGE_DEFAULT;
            }
        }

        /// <summary>
        /// Instancier une catalogue target 
        /// </summary>
        /// <param name="data">définition d'une cible</param>
        public CatalogTargetDataModel(String file, AstroTargetDTO data) : base(data) {
            // This entry has no parent catalog, so CompareTo must not be called on it.
            _parent = null;
            _isDuplication = false;
            _sortName = String.Empty;
            _constellation = new ConstellationDataModel(new AstroConstellationDTO() { Code = "---", Label = "Carte Globale" });
            // This sets Magnitude on the DTO passed in, so the caller's object is changed too.
            _data.Magnitude = 0;

            _imageSource = new Uri(file, UriKind.Absolute);
        }

        /// <summary>
        /// Instancier une catalogue target 
        /// </summary>
        /// <param name="data">définition d'une cible</param>
        public CatalogTargetDataModel(String file, AstroTargetDTO data, ConstellationDataModel constellation, Double? magnitude) : base(data) {
            // This entry also has no parent catalog, so CompareTo must not be called on it.
            _parent = null;
            _isDuplication = false;
            _sortName = constellation.Label;
            _constellation = constellation;
            _data.Magnitude = magnitude;

            _imageSource = new Uri(file, UriKind.Absolute);
        }

        /// <summary>
        /// Comparer 2 catalogues
        /// </summary>
        /// <param name="other">second catalogue</param>
        /// <returns>valeur d'ordre</returns>
        public Int32 CompareTo(CatalogTargetDataModel other) {
            // Entries are ordered by catalog Order first, then by the zero-padded SortName.
            if (_parent.Order != other.Parent.Order) {
                return _parent.Order.CompareTo(other.Parent.Order);
            } else {
                return _sortName.CompareTo(other.SortName);
            }
        }

        private String GetSortName() {
            String name = _data.Name;
            String prefix = String.Empty;
            String orig = String.Empty;
            String suffix = String.Empty;

            if (_data.Catalog == TargetCatalogs.Messier) {
                orig = _data.Messier;
                prefix = "M";
            } else if (_data.Catalog == TargetCatalogs.NGC) {
                orig = _data.NGC;
                prefix = "NGC";
            } else if (_data.Catalog == TargetCatalogs.IC) {
                orig = _data.IC;
                prefix = "IC";
            } else if (_data.Catalog == TargetCatalogs.Caldwell) {
                orig = _data.Caldwell;
                prefix = "C";
            }

            // Objects outside the four catalogs sort by their plain Name.
            if (String.IsNullOrWhiteSpace(prefix)) {
                return name;
            }

            // Trailing non-digit characters are collected as a suffix. Index 0 is never examined.
            // "IC1396A" gives suffix "A".
            for (Int32 i = orig.Length - 1; i > 0; i--) {
                if (orig[i] >= '0' && orig[i] <= '9')
                    break;

                suffix = orig[i].ToString() + suffix;
            }

            if (!String.IsNullOrWhiteSpace(suffix)) {
                // The number is padded to five digits so text order matches numeric order. For
                // example, "IC1396A" becomes "IC01396A" and "M31" becomes "M00031".
                name = prefix + Int32.Parse(orig.Substring(prefix.Length, orig.Length - (prefix.Length + suffix.Length))).ToString("00000") + suffix;
            } else {
                name = prefix + Int32.Parse(orig.Substring(prefix.Length)).ToString("00000");
            }

            return name;
        }
    }
}
