/*
 * Maps the update server's definition to typed objects: each of its eight entries pairs a download
 * address with a version, both plain strings, under the serialized key set by its DataMember name.
 */
using System.Runtime.Serialization;

namespace BradaRa.Common.Updater
{
    /// <summary>
    /// Definition of the updates offered by the update server
    /// </summary>
    [DataContract]
    public sealed class UpdaterDefinitionDTO
    {
        /// <summary>
        /// Renaming a property keeps its wire key, but changing a Name stops existing definitions
        /// from filling it. An entry missing from the data is left null.
        /// </summary>
        [DataMember(Name="app")]
        public UpdaterItemDTO App { get; set; }

        [DataMember(Name="autoUpdater")]
        public UpdaterItemDTO AutoUpdater { get; set; }

        [DataMember(Name="database")]
        public UpdaterItemDTO Database { get; set; }

        [DataMember(Name="mediaCaldwell")]
        public UpdaterItemDTO MediaCaldwell { get; set; }

        [DataMember(Name="mediaGeneral")]
        public UpdaterItemDTO MediaGeneral { get; set; }

        [DataMember(Name="mediaIC")]
        public UpdaterItemDTO MediaIC { get; set; }

        [DataMember(Name="mediaNGC")]
        public UpdaterItemDTO MediaNGC { get; set; }

        [DataMember(Name="mediaSH2")]
        public UpdaterItemDTO MediaSH2 { get; set; }
    }

    /// <summary>
    /// One update : its version and the address of its file
    /// </summary>
    [DataContract]
    public sealed class UpdaterItemDTO
    {
        [DataMember(Name="url")]
        public string Url { get; set; }

        [DataMember(Name="version")]
        public string Version { get; set; }
    }
}
