using System.Runtime.Serialization;

namespace BradaRa.Client.Models
{
    /// <summary>
    /// Filtre d'une source de l'ancienne version (voir <see cref="DataStructures.Compatibility.DeprecatedSourceSettings"/>)
    /// </summary>
    [DataContract]
    public sealed class TelescopeFilter
    {
        [DataMember] public string Code { get; set; }
        [DataMember] public string Name { get; set; }
    }
}
