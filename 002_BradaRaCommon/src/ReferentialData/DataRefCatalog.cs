/*
 * Holds one catalog row from SQLite. Initialize copies the CAT_ columns of the reader's current
 * row, and Clone makes an independent copy.
 */
using System.Data.SQLite;

namespace BradaRa.Common.ReferentialData
{
    /// <summary>
    /// Referential catalog read from the database
    /// </summary>
    public sealed class DataRefCatalog
    {
        public string Directory { get; set; }

        public long ID { get; set; }

        public string Image { get; set; }

        public string Name { get; set; }

        public long Order { get; set; }

        /// <summary>
        /// Clone by memberwise clone
        /// </summary>
        /// <returns></returns>
        public DataRefCatalog Clone()
        {
            // A shallow copy is enough because every field is a string or a long.
            return (DataRefCatalog)MemberwiseClone();
        }
        public void Initialize(SQLiteDataReader reader)
        {
            // The reader must be positioned on a row whose result includes all five CAT_ columns.
            ID=Extensions.FromDbLong(reader["CAT_ID"]);
            Name=Extensions.FromDbString(reader["CAT_NAME"]);
            Image=Extensions.FromDbString(reader["CAT_IMAGE"]);
            Directory=Extensions.FromDbString(reader["CAT_DIR"]);
            Order=Extensions.FromDbLong(reader["CAT_ORDER"]);
        }
    }
}
