using System.Data.SQLite;

namespace BradaRa.Common.ReferentialData
{
    /// <summary>
    /// Referential target type read from the database
    /// </summary>
    public sealed class DataRefType
    {

        public long ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Clone by memberwise clone
        /// </summary>
        /// <returns></returns>
        public DataRefType Clone()
        {
            // A shallow copy suffices because both members are values or immutable strings.
            return (DataRefType)MemberwiseClone();
        }
        /// <summary>
        /// DataRefTarget also calls this on its own row, which must then include TYP_NAME.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            ID=Extensions.FromDbLong(reader["TYP_ID"]);
            Name=Extensions.FromDbString(reader["TYP_NAME"]);
        }
    }
}
