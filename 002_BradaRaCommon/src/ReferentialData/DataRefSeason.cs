using System.Data.SQLite;

namespace BradaRa.Common.ReferentialData
{
    /// <summary>
    /// Referential season read from the database
    /// </summary>
    public sealed class DataRefSeason
    {

        public long ID { get; set; }

        public string Name { get; set; }


        /// <summary>
        /// Clone by memberwise clone
        /// </summary>
        /// <returns></returns>
        public DataRefSeason Clone()
        {
            // A shallow copy suffices because both members are values or immutable strings.
            return (DataRefSeason)MemberwiseClone();
        }
        /// <summary>
        /// DataRefConstellation also calls this on its own row, which must then include SEA_NAME.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            ID=Extensions.FromDbLong(reader["SEA_ID"]);
            Name=Extensions.FromDbString(reader["SEA_NAME"]);
        }
    }
}
