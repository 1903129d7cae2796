using System;
using System.Data.SQLite;

namespace BradaRa.Common.ReferentialData
{
    /// <summary>
    /// Referential target read from the database
    /// </summary>
    public sealed class DataRefTarget
    {

        public DataRefTarget()
        {
        }

        /// <summary>
        /// Caldwell name
        /// </summary>
        public string Caldwell { get; set; }

        /// <summary>
        /// Catalog
        /// </summary>
        public DataRefCatalog Catalog { get; set; }

        /// <summary>
        /// Catalog ID
        /// </summary>
        public long? CatalogID { get; set; }

        /// <summary>
        /// Constellation
        /// </summary>
        public DataRefConstellation Constellation { get; set; }

        /// <summary>
        /// Constellation ID
        /// </summary>
        public string ConstellationID { get; set; }

        /// <summary>
        /// Target declionation
        /// </summary>
        public double? Declination { get; set; }

        /// <summary>
        /// Distance in light years
        /// </summary>
        public long? Distance { get; set; }

        /// <summary>
        /// IC name
        /// </summary>
        public string IC { get; set; }

        /// <summary>
        /// Unique identifier of the target
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Generic neam of the art image file
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// Target magnitude as documented
        /// </summary>
        public double? Magnitude { get; set; }

        /// <summary>
        /// Target magnitude in blue
        /// </summary>
        public double? MagnitudeB { get; set; }

        /// <summary>
        /// TArget magnitude in H
        /// </summary>
        public double? MagnitudeH { get; set; }

        /// <summary>
        /// Target magnitude in J
        /// </summary>
        public double? MagnitudeJ { get; set; }

        /// <summary>
        /// Target magnitude in K
        /// </summary>
        public double? MagnitudeK { get; set; }

        /// <summary>
        /// Target surface magnitude
        /// </summary>
        public double? MagnitudeSurface { get; set; }

        /// <summary>
        /// Messier name
        /// </summary>
        public string Messier { get; set; }

        /// <summary>
        /// Target name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Number of elements loaded
        /// </summary>
        public long NbSources { get; set; }

        /// <summary>
        /// Target NGC
        /// </summary>
        public string NGC { get; set; }

        /// <summary>
        /// Target right assention
        /// </summary>
        public double? RightAssencion { get; set; }

        /// <summary>
        /// Target SH2
        /// </summary>
        public string SH2 { get; set; }

        /// <summary>
        /// Type of target
        /// </summary>
        public DataRefType Type { get; set; }

        /// <summary>
        /// TArget type neum
        /// </summary>
        public long? TypeID { get; set; }

        /// <summary>
        /// a target may have a different virtual name depending on his catalog membership.
        /// </summary>
        public string VirtualName { get; set; }

        /// <summary>
        /// Create a reference target from database reader
        /// </summary>
        /// <param name="reader"></param>
        public void Initialize(SQLiteDataReader reader,bool catalogInfo=false,bool constellationInfo=false,bool typeInfo=false,bool seasonInfo=false,bool quadrantInfo=false,bool zoneInfo=false)
        {
            // Every column read through the indexer, RESULT_COUNT included, must be in the query.
            // Only SUB_NAME is optional.
            Caldwell=Extensions.FromDbString(reader["TAR_CALDWELL"]);
            Declination=Extensions.FromDbDoubleNullable(reader["TAR_DEC"]);
            Distance=Extensions.FromDbLongNullable(reader["TAR_DISTANCE"]);
            IC=Extensions.FromDbString(reader["TAR_IC"]);
            ID=Extensions.FromDbString(reader["TAR_ID"]);
            Image=Extensions.FromDbString(reader["TAR_IMAGE"]);
            Magnitude=Extensions.FromDbDoubleNullable(reader["TAR_MAG"]);
            MagnitudeB=Extensions.FromDbDoubleNullable(reader["TAR_MAGB"]);
            MagnitudeH=Extensions.FromDbDoubleNullable(reader["TAR_MAGH"]);
            MagnitudeJ=Extensions.FromDbDoubleNullable(reader["TAR_MAGJ"]);
            MagnitudeK=Extensions.FromDbDoubleNullable(reader["TAR_MAGK"]);
            MagnitudeSurface=Extensions.FromDbDoubleNullable(reader["TAR_MAGSUR"]);
            Messier=Extensions.FromDbString(reader["TAR_MESSIER"]);
            Name=Extensions.FromDbString(reader["TAR_NAME"]);
            NGC=Extensions.FromDbString(reader["TAR_NGC"]);
            RightAssencion=Extensions.FromDbDoubleNullable(reader["TAR_RA"]);
            SH2=Extensions.FromDbString(reader["TAR_SH2"]);
            // Foreign keys are always read. The flags below only decide whether the joined objects
            // are built too.
            CatalogID=Extensions.FromDbLongNullable(reader["CAT_ID"]);
            ConstellationID=Extensions.FromDbString(reader["CON_ID"]);
            TypeID=Extensions.FromDbLongNullable(reader["TYP_ID"]);
            NbSources=Extensions.FromDbLong(reader["RESULT_COUNT"]);

            // Nested objects come from this same row, so each enabled flag needs that table's
            // joined columns. With a flag false or its ID null, the property keeps its previous
            // value.
            if(catalogInfo)
            {
                if(CatalogID!=null)
                {
                    Catalog=new DataRefCatalog();
                    Catalog.Initialize(reader);
                }
            }
            if(constellationInfo)
            {
                // Only null is tested here, not an empty string.
                if(ConstellationID!=null)
                {
                    Constellation=new DataRefConstellation();
                    // The season, quadrant and zone flags act only through the constellation.
                    // Without constellationInfo they are ignored.
                    Constellation.Initialize(reader,seasonInfo: seasonInfo,quadrantInfo: quadrantInfo,zoneInfo: zoneInfo);
                }
            }
            if(typeInfo)
            {
                if(TypeID!=null)
                {
                    Type=new DataRefType();
                    Type.Initialize(reader);
                }
            }
            // SUB_NAME appears only in some queries. When it is absent, VirtualName keeps its
            // previous value.
            if(Extensions.HasColumn(reader,"SUB_NAME"))
            {
                VirtualName=Extensions.FromDbString(reader["SUB_NAME"]);
            }
        }
    }
}
