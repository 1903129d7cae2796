using BradaRa.Common.Database;
using BradaRa.Client.ViewModels.Core;

using System;

namespace BradaRa.Client.DataModels {
    /// <summary>
    /// Représente une constellation
    /// </summary>
    public sealed class ConstellationDataModel : BaseDataModel<AstroConstellationDTO>, IComparable<ConstellationDataModel> {
        /// <summary>
        /// Code IAU
        /// </summary>
        public String Code { get { return _data.Code; } }
        /// <summary>
        /// Declinaison du centre de la constellation
        /// </summary>
        public String Dec { get { return _data.Dec; } }
        /// <summary>
        /// Nom français
        /// </summary>
        public String Label { get { return _data.Label; } }
        /// <summary>
        /// Nom latin
        /// </summary>
        public String LabelLatin { get { return _data.LabelLatin; } }
        /// <summary>
        /// Etoile Principale
        /// </summary>
        public String MainStar { get { return _data.MainStar; } }
        /// <summary>
        /// Quadrant de la sphère occupé par la constellation
        /// </summary>
        public ConstellationQuadrants? Quadrant { get { return _data.Quadrant; } }
        /// <summary>
        /// Right Ascencion du centre de la constellation
        /// </summary>
        public String RA { get { return _data.RA; } }
        /// <summary>
        /// Saison propice pour l'observation de la constellation
        /// </summary>
        public ConstellationSeasons? Season { get { return _data.Season; } }

        /// <summary>
        /// Instancier une consellation
        /// </summary>
        /// <param name="data">données issues de l'API</param>
        public ConstellationDataModel(AstroConstellationDTO data) : base(data) { }

        /// <summary>
        /// Compare 2 constellations
        /// </summary>
        /// <param name="other">instance de comparaison</param>
        /// <returns>Vrai si equivalent</returns>
        public Int32 CompareTo(ConstellationDataModel other) {
            // Constellations are ordered by their French label, using culture-sensitive string
            // comparison.
            return this.Label.CompareTo(other.Label);
        }
    }
}
