/*
 * Holds one constellation row read from SQLite, plus optional season, quadrant and zone objects
 * built from the same row. Initialize always reads the constellation columns and the three
 * nullable foreign IDs, then builds each nested object only when asked. Clone copies the whole
 * object, including copies of the nested ones.
 */
using System.Data.SQLite;

namespace BradaRa.Common.ReferentialData
{
    /// <summary>
    /// Referential constellation read from the database
    /// </summary>
    public sealed class DataRefConstellation
    {
        public string Declination { get; set; }

        public string ID { get; set; }

        public string Label { get; set; }

        public string LabelLatin { get; set; }

        public string MainStar { get; set; }

        public DataRefQuadrant Quadrant { get; set; }

        public long? QuadrantID { get; set; }

        public string RightAssencion { get; set; }

        public DataRefSeason Season { get; set; }

        public long? SeasonID { get; set; }

        public DataRefZone Zone { get; set; }

        public long? ZoneID { get; set; }

        /// <summary>
        /// Clone by memberwise clone
        /// </summary>
        /// <returns></returns>
        public DataRefConstellation Clone()
        {
            // MemberwiseClone shares the nested objects, so they are cleared and then replaced by
            // their own clones. This leaves the copy with no links to the original's children.
            var result=(DataRefConstellation)MemberwiseClone();
            result.Quadrant=null;
            result.Season=null;
            result.Zone=null;

            if(Season!=null)
            {
                result.Season=Season.Clone();
            }
            if(Zone!=null)
            {
                result.Zone=Zone.Clone();
            }
            if(Quadrant!=null)
            {
                result.Quadrant=Quadrant.Clone();
            }

            return result;
        }

        public void Initialize(SQLiteDataReader reader,bool seasonInfo=false,bool quadrantInfo=false,bool zoneInfo=false)
        {
            ID=Extensions.FromDbString(reader["CON_ID"]);
            Label=Extensions.FromDbString(reader["CON_LABEL"]);
            LabelLatin=Extensions.FromDbString(reader["CON_LABELLATIN"]);
            MainStar=Extensions.FromDbString(reader["CON_MAINSTAR"]);
            Declination=Extensions.FromDbString(reader["CON_DEC"]);
            RightAssencion=Extensions.FromDbString(reader["CON_RA"]);
            SeasonID=Extensions.FromDbLongNullable(reader["SEA_ID"]);
            QuadrantID=Extensions.FromDbLongNullable(reader["QUA_ID"]);
            ZoneID=Extensions.FromDbLongNullable(reader["ZON_ID"]);
            // A nested object is built only when its flag is set and its ID is not null. So with
            // seasonInfo true but SEA_ID null, Season keeps whatever it held before.
            if(seasonInfo)
            {
                if(SeasonID!=null)
                {
                    Season=new DataRefSeason();
                    // This reads from the same row, so the query must also select SEA_NAME. The
                    // same holds for QUA_NAME and ZON_NAME below.
                    Season.Initialize(reader);
                }
            }
            if(quadrantInfo)
            {
                if(QuadrantID!=null)
                {
                    Quadrant=new DataRefQuadrant();
                    Quadrant.Initialize(reader);
                }
            }
            if(zoneInfo)
            {
                if(ZoneID!=null)
                {
                    Zone=new DataRefZone();
                    Zone.Initialize(reader);
                }
            }
        }
    }
}
