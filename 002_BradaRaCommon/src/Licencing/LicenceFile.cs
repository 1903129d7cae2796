/*
 * Stores licensed users as JSON with each user's email and licence key kept AES-encrypted, while
 * code reads them as plain text. Each setter on a user recomputes its partner value through the
 * shared Encrypt and Decrypt, and Load and Save move the list to and from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace BradaRa.Common.Licencing
{
    [DataContract]
    public enum BradaRaRights
    {
        Admin=0x00,

        AstroAll=0x01,

    }

    /// <summary>
    /// Licenced user mode as a profile active in logging time
    /// </summary>
    [DataContract]
    public sealed class LicenceUser
    {
        /// <summary>
        /// Only the setters below write these fields, so each plain value and its encrypted form
        /// always match.
        /// </summary>
        string _email;
        string _emailEncrypted;
        string _licence;
        string _licenceEncrypted;

        /// <summary>
        /// Rights is left null here, and the licence key starts as a fresh GUID string that its
        /// setter encrypts at once.
        /// </summary>
        public LicenceUser()
        {
            Email="* Pas d'email *";
            Licence=Guid.NewGuid().ToString();
        }

        [IgnoreDataMember]
        public string Email { get => _email; set { _email=value; _emailEncrypted=LicenceFile.Encrypt(_email); } }

        /// <summary>
        /// This property is serialized under the plain name, so the file holds only ciphertext. On
        /// load, this setter decrypts it into Email.
        /// </summary>
        [DataMember(Name = "Email")]
        public string EmailEncrypted { get => _emailEncrypted; set { _emailEncrypted=value; _email=LicenceFile.Decrypt(_emailEncrypted); } }

        [IgnoreDataMember]
        public string Licence { get => _licence; set { _licence=value; _licenceEncrypted=LicenceFile.Encrypt(_licence); } }

        [DataMember(Name = "Licence")]
        public string LicenceEncrypted { get => _licenceEncrypted; set { _licenceEncrypted=value; _licence=LicenceFile.Decrypt(_licenceEncrypted); } }

        [DataMember]
        public List<BradaRaRights> Rights { get; set; }
    }

    /// <summary>
    /// File of licenced users (the embedded global list or the local licence)
    /// </summary>
    [DataContract]
    public sealed class LicenceFile
    {
        /// <summary>
        /// SHA-256 of a fixed UTF-8 string gives a 32-byte key, so both Encrypt and Decrypt use
        /// AES-256.
        /// </summary>
        private static readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes("BradaRa.Common.Licencing.LicenceFile"));

        public LicenceFile()
        {
            Licences=new List<LicenceUser>();
        }

        [DataMember]
        public List<LicenceUser> Licences { get; set; }

        /// <summary>
        /// Decrypts a value written by <see cref="Encrypt"/>. An empty value stays empty.
        /// </summary>
        public static string Decrypt(string value)
        {
            if(string.IsNullOrEmpty(value))
                return value;

            // The stored layout is the 16-byte IV followed by the CBC ciphertext.
            byte[] data=Convert.FromBase64String(value);
            using(Aes aes=Aes.Create())
            {
                aes.Key=_key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16),data.AsSpan(0,16)));
            }
        }

        /// <summary>
        /// Encrypts a value (AES, random IV written before the data, base 64). An empty value stays empty.
        /// </summary>
        public static string Encrypt(string value)
        {
            if(string.IsNullOrEmpty(value))
                return value;

            using(Aes aes=Aes.Create())
            {
                aes.Key=_key;
                aes.GenerateIV();
                // The IV is random on each call, so equal inputs give different output. With the
                // default PKCS7 padding, "abc" gives 16 bytes, 32 with the IV, which is 44 base 64
                // characters.
                byte[] data=aes.EncryptCbc(Encoding.UTF8.GetBytes(value),aes.IV);
                byte[] result=new byte[16+data.Length];
                aes.IV.CopyTo(result,0);
                data.CopyTo(result,16);
                return Convert.ToBase64String(result);
            }
        }

        public static LicenceFile Load(string filename)
        {
            using(StreamReader reader=new StreamReader(filename))
            {
                return Load(reader);
            }
        }

        public static LicenceFile Load(StreamReader reader)
        {
            DataContractJsonSerializer serializer=new DataContractJsonSerializer(typeof(LicenceFile));
            LicenceFile value=(LicenceFile)serializer.ReadObject(reader.BaseStream);
            // The serializer does not run the constructor, so a file without a Licences entry
            // would otherwise leave the list null.
            value.Licences??=new List<LicenceUser>();
            return value;
        }

        public void Save(string filename)
        {
            // Using the full path means a bare file name still yields a folder, the current one.
            // File.Create then overwrites any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            using(FileStream stream=File.Create(filename))
            {
                new DataContractJsonSerializer(typeof(LicenceFile)).WriteObject(stream,this);
            }
        }
    }
}
