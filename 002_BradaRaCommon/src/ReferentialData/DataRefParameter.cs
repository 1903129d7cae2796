/*
 * Maps the PAR_ID and PAR_VALUE columns of the reader's current row onto a string key and value.
 */
using System.Data.SQLite;

namespace BradaRa.Common.ReferentialData
{
    /// <summary>
    /// Referential parameter read from the database
    /// </summary>
    public sealed class DataRefParameter
    {

        public string ID { get; set; }

        public string Value { get; set; }

        public void Initialize(SQLiteDataReader reader)
        {
            ID=Extensions.FromDbString(reader["PAR_ID"]);
            Value=Extensions.FromDbString(reader["PAR_VALUE"]);
        }
    }
}
