using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BradaRa.Client.Models.DataStructures.Compatibility
{
    /// <summary>
    /// Paramètres d'une source de l'ancienne version (filtres et sites de .datas/settings.dat)
    /// </summary>
    [DataContract]
    public sealed class DeprecatedSourceSettings
    {
        #region Properties

        [DataMember] public List<TelescopeFilter> Filters { get; set; }
        [DataMember] public List<ObservationSite> Sites { get; set; }

        #endregion

        #region Methods

        public static DeprecatedSourceSettings Load(string filename) => DataContractFile.Load<DeprecatedSourceSettings>(filename);

        #endregion
    }
}
