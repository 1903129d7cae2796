using System.Data.SQLite;

namespace BradaRa.Common.ReferentialData
{
    /// <summary>
    /// Referential zone read from the database
    /// </summary>
    public sealed class DataRefZone
    {

        public long ID { get; set; }


        public string Name { get; set; }

        /// <summary>
        /// Clone by memberwise clone
        /// </summary>
        /// <returns></returns>
        public DataRefZone Clone()
        {
            // A shallow copy suffices because both members are values or immutable strings.
            return (DataRefZone)MemberwiseClone();
        }
        /// <summary>
        /// DataRefConstellation also calls this on its own row, which must then include ZON_NAME.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            ID=Extensions.FromDbLong(reader["ZON_ID"]);
            Name=Extensions.FromDbString(reader["ZON_NAME"]);
        }
    }
}
