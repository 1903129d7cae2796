using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BradaRa.Common.Licencing
{
    [DataContract]
    public enum BradaRaRights
    {
        Admin=0x00,

    }

    /// <summary>
    /// Licenced user mode as a profile active in logging time
    /// </summary>
    [DataContract]
    public sealed class LicenceUser
    {
        string _email;
        string _emailEncrypted;
        string _licence;
        string _licenceEncrypted;

        public LicenceUser()
        {
            Email="* Pas d'email *";
            Licence=Guid.NewGuid().ToString();
        }

        [IgnoreDataMember]
        public string Email { get => _email; set { _email=value; _emailEncrypted=LicenceFile.Encrypt(_email); } }

        [DataMember(Name = "Email")]
        public string EmailEncrypted { get => _emailEncrypted; set { _emailEncrypted=value; _email=LicenceFile.Decrypt(_emailEncrypted); } }

        [IgnoreDataMember]
        public string Licence { get => _licence; set { _licence=value; _licenceEncrypted=LicenceFile.Encrypt(_licence); } }

        [DataMember(Name = "Licence")]
        public string LicenceEncrypted { get => _licenceEncrypted; set { _licenceEncrypted=value; _licence=LicenceFile.Decrypt(_licenceEncrypted); } }

        [DataMember]
        public List<BradaRaRights> Rights { get; set; }
    }
}
