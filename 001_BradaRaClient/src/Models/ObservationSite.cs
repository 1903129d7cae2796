using System;
using System.Runtime.Serialization;

namespace BradaRa.Client.Models
{
    /// <summary>
    /// Site d'observation d'une source de l'ancienne version (voir <see cref="DataStructures.Compatibility.DeprecatedSourceSettings"/>)
    /// </summary>
    [DataContract]
    public sealed class ObservationSite
    {
        [DataMember] public string Description { get; set; }
        [DataMember] public Guid ID { get; set; }
        [DataMember] public double? Latitude { get; set; }
        [DataMember] public double? Longitude { get; set; }
        [DataMember] public string Name { get; set; }
    }
}
