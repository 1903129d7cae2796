/*
 * Holds one version string for each downloaded data set: the database, each media collection and
 * the updater. Load and Save go through DataContractFile. Every version starts at "0" until a
 * loaded file replaces it.
 */
using System.Runtime.Serialization;
using BradaRa.Client.Models.DataStructures;

namespace BradaRa.Client.DataModels
{
    /// <summary>
    /// Versions des données téléchargées (Datas/Versions.dat)
    /// </summary>
    [DataContract]
    public sealed class AppVersions
    {
        #region Properties

        [DataMember] public string Database { get; set; } = "0";
        [DataMember] public string MediaCaldwell { get; set; } = "0";
        [DataMember] public string MediaGeneral { get; set; } = "0";
        [DataMember] public string MediaIC { get; set; } = "0";
        [DataMember] public string MediaNGC { get; set; } = "0";
        [DataMember] public string MediaSH2 { get; set; } = "0";
        [DataMember] public string Updater { get; set; } = "0";

        #endregion

        #region Methods

        public static AppVersions Load(string filename) => DataContractFile.Load<AppVersions>(filename);

        public void Save(string filename) => DataContractFile.Save(this, filename);

        #endregion
    }
}
