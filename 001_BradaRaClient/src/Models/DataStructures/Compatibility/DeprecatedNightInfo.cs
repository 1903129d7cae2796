/*
 * Data contract for a night's information in the legacy layout: date, title, description and an
 * optional site id. It only offers Load, through DataContractFile, so legacy nights can be read
 * but not written back.
 */
using System;
using System.Runtime.Serialization;

namespace BradaRa.Client.Models.DataStructures.Compatibility
{
    /// <summary>
    /// Informations d'une nuit de l'ancienne version (.datas/.nights/yyyy/night_yyyyMMdd.dat)
    /// </summary>
    [DataContract]
    public sealed class DeprecatedNightInfo
    {
        #region Properties

        [DataMember] public DateTime Date { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public Guid? Site { get; set; }
        [DataMember] public string Title { get; set; }

        #endregion

        #region Methods

        public static DeprecatedNightInfo Load(string filename) => DataContractFile.Load<DeprecatedNightInfo>(filename);

        #endregion
    }
}
