using System.Data.SQLite;

namespace BradaRa.Common.ReferentialData
{
    /// <summary>
    /// Referential quadrant read from the database
    /// </summary>
    public sealed class DataRefQuadrant
    {

        public long ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Clone by memberwise clone
        /// </summary>
        /// <returns></returns>
        public DataRefQuadrant Clone()
        {
            // A shallow copy suffices because both members are values or immutable strings.
            return (DataRefQuadrant)MemberwiseClone();
        }
        /// <summary>
        /// DataRefConstellation also calls this on its own row, which must then include QUA_NAME.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            ID=Extensions.FromDbLong(reader["QUA_ID"]);
            Name=Extensions.FromDbString(reader["QUA_NAME"]);
        }
    }
}
