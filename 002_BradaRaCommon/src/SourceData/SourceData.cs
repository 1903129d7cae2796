/*
 * Maps rows from an SQLite reader into plain objects for the program's observation data: nights,
 * sites, equipment, targets, filters, light, mosaic, video, bias, dark and flat files, results and
 * summary counts. Each Initialize reads fixed column names from the current row. Optional flags
 * build related objects from that same row, which cascades down, for example from file to target,
 * night, site and equipment. So the query behind the reader must join in and expose every column
 * the chosen flags need. Clone copies members shallowly, then swaps selected single references for
 * their own clones. Lists and any reference not replaced stay shared with the original.
 */
using System;
using System.Data.SQLite;
using System.Runtime.Serialization;

namespace BradaRa.Common.SourceData
{
    public sealed class DataFileMosaic
    {
        public string Binning
        {
            get; set;
        }

        public string File
        {
            get; set;
        }

        public DataFilter Filter
        {
            get; set;
        }
        public string FilterID
        {
            get; set;
        }

        public long? Gain
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public bool Ignore
        {
            get; set;
        }

        public long? ISO
        {
            get; set;
        }

        public long PosX
        {
            get; set;
        }

        public long PosY
        {
            get; set;
        }

        public DataTarget Target
        {
            get; set;
        }

        public long TargetID
        {
            get; set;
        }

        public long? Temperature
        {
            get; set;
        }

        public long? Time
        {
            get; set;
        }

        #region Public methods

        /// <summary>
        /// Only Target is deep-copied; Filter is left pointing at the same DataFilter as the
        /// original. The cloned Target's Lights and Mosaics lists also stay shared, because
        /// DataTarget.Clone copies them by reference.
        /// </summary>
        public DataFileMosaic Clone()
        {
            DataFileMosaic value = (DataFileMosaic)this.MemberwiseClone();

            value.Target = null;
            if (this.Target is not null)
            {
                value.Target = this.Target.Clone();
            }

            return value;
        }

        /// <summary>
        /// Flags cascade: nightInfo, siteInfo and equipmentInfo have an effect only when targetInfo
        /// is true, since only DataTarget.Initialize consumes them. When a flag is false, the
        /// matching property is not touched, so re-initializing an existing object keeps its old
        /// Filter or Target.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool filterInfo = false, bool targetInfo = false,
            bool nightInfo = false, bool siteInfo = false, bool equipmentInfo = false)
        {
            this.Binning = reader["MOS_BINNING"].FromDbString();
            this.File = reader["MOS_FILE"].FromDbString();
            this.Gain = reader["MOS_GAIN"].FromDbLongNullable();
            this.ID = reader["MOS_ID"].FromDbLong();
            this.Ignore = reader["MOS_IGNORE"].FromDbBool();
            this.ISO = reader["MOS_ISO"].FromDbLongNullable();
            this.Temperature = reader["MOS_TEMP"].FromDbLongNullable();
            this.Time = reader["MOS_TIME"].FromDbLongNullable();
            this.PosX = reader["MOS_POSX"].FromDbLong();
            this.PosY = reader["MOS_POSY"].FromDbLong();
            this.TargetID = reader["TAR_ID"].FromDbLong();
            this.FilterID = reader["FIL_CODE"].FromDbString();

            // A filter object is built only when the row carries a filter code, and it reads
            // FIL_CODE and FIL_NAME from the same row. With filterInfo true, FIL_NAME must
            // therefore be in the query.
            if (filterInfo && this.FilterID is not null)
            {
                this.Filter = new DataFilter();
                this.Filter.Initialize(reader);
            }

            if (targetInfo)
            {
                // A new DataTarget is created on every call with the flag set, whatever TAR_ID
                // holds. DataTarget then reads TAR_NAME and NIG_ID from this row.
                this.Target = new DataTarget();
                this.Target.Initialize(reader, nightInfo, siteInfo, equipmentInfo);
            }
        }

        #endregion
    }

    public sealed class DataFileVideo
    {
        public string File
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public bool Ignore
        {
            get; set;
        }

        public DataTarget Target
        {
            get; set;
        }

        public long TargetID
        {
            get; set;
        }

        public long? Time
        {
            get; set;
        }

        #region Public methods

        /// <summary>
        /// As with mosaics, only Target is deep-copied; everything else is value-typed or a string.
        /// </summary>
        public DataFileVideo Clone()
        {
            DataFileVideo value = (DataFileVideo)this.MemberwiseClone();

            value.Target = null;
            if (this.Target is not null)
            {
                value.Target = this.Target.Clone();
            }

            return value;
        }

        /// <summary>
        /// Same cascade as DataFileMosaic.Initialize, without any filter. nightInfo and the flags
        /// after it matter only when targetInfo is true.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool targetInfo = false, bool nightInfo = false, bool siteInfo = false, bool equipmentInfo = false)
        {
            this.File = reader["VID_FILE"].FromDbString();
            this.ID = reader["VID_ID"].FromDbLong();
            this.Ignore = reader["VID_IGNORE"].FromDbBool();
            this.Time = reader["VID_TIME"].FromDbLongNullable();
            this.TargetID = reader["TAR_ID"].FromDbLong();

            if (targetInfo)
            {
                this.Target = new DataTarget();
                this.Target.Initialize(reader, nightInfo, siteInfo, equipmentInfo);
            }
        }

        #endregion
    }

    public sealed class DataFilter
    {
        public string Code
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        #region Public methods

        /// <summary>
        /// Both members are strings, so a memberwise copy is already independent.
        /// </summary>
        public DataFilter Clone()
        {
            return (DataFilter)this.MemberwiseClone();
        }

        /// <summary>
        /// Reads the joined-table column names FIL_CODE and FIL_NAME. These are used when a filter
        /// is nested under a light, flat or mosaic row.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            this.Code = reader["FIL_CODE"].FromDbString();
            this.Name = reader["FIL_NAME"].FromDbString();
        }

        /// <summary>
        /// Reads FILCODE and FILNAME without underscores, which are the aliases used by the
        /// per-target summary query read in DataNightTargetSummaryItem.
        /// </summary>
        public void InitializeSummary(SQLiteDataReader reader)
        {
            this.Code = reader["FILCODE"].FromDbString();
            this.Name = reader["FILNAME"].FromDbString();
        }

        #endregion
    }

    public sealed class DataGlobalBias
    {
        public DataEquipment Equipment
        {
            get; set;
        }

        public long? EquipmentID
        {
            get; set;
        }

        public string File
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        #region Public methods

        public DataGlobalBias Clone()
        {
            DataGlobalBias value = (DataGlobalBias)this.MemberwiseClone();

            value.Equipment = null;
            if (this.Equipment is not null)
            {
                value.Equipment = this.Equipment.Clone();
            }

            return value;
        }

        /// <summary>
        /// Equipment is built only when the flag is set and the row has a non-null EQU_ID. A bias
        /// that has no equipment keeps Equipment null even when equipmentInfo is true.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool equipmentInfo = false)
        {
            this.File = reader["GBI_FILE"].FromDbString();
            this.ID = reader["GBI_ID"].FromDbLong();
            this.EquipmentID = reader["EQU_ID"].FromDbLongNullable();

            if(equipmentInfo)
            {
                if(this.EquipmentID.HasValue)
                {
                    this.Equipment = new DataEquipment();
                    this.Equipment.Initialize(reader);
                }
            }
        }

        #endregion
    }

    public sealed class DataGlobalDark
    {
        public DataEquipment Equipment
        {
            get; set;
        }

        public long? EquipmentID
        {
            get; set;
        }

        public string File
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public long? Time
        {
            get; set;
        }

        #region Public methods

        public DataGlobalDark Clone()
        {
            DataGlobalDark value = (DataGlobalDark)this.MemberwiseClone();

            value.Equipment = null;
            if (this.Equipment is not null)
            {
                value.Equipment = this.Equipment.Clone();
            }

            return value;
        }

        /// <summary>
        /// Same equipment rule as DataGlobalBias: the flag alone is not enough, EQU_ID must also be
        /// present in the row.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool equipmentInfo = false)
        {
            this.File = reader["GDA_FILE"].FromDbString();
            this.ID = reader["GDA_ID"].FromDbLong();
            this.Time = reader["GDA_TIME"].FromDbLongNullable();
            this.EquipmentID = reader["EQU_ID"].FromDbLongNullable();

            if (equipmentInfo)
            {
                if (this.EquipmentID.HasValue)
                {
                    this.Equipment = new DataEquipment();
                    this.Equipment.Initialize(reader);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds one observing session. The Biases, Darks, Flats and Targets lists are not filled by
    /// Initialize and stay null until other code assigns them.
    /// </summary>
    public sealed class DataNight
    {
        public System.Collections.Generic.List<DataFileBias> Biases
        {
            get; set;
        }

        public System.Collections.Generic.List<DataFileDark> Darks
        {
            get; set;
        }

        public DateTime Date
        {
            get; set;
        }

        public string Description
        {
            get; set;
        }

        public DataEquipment Equipment
        {
            get; set;
        }
        public long? EquipmentID
        {
            get; set;
        }

        public System.Collections.Generic.List<DataFileFlat> Flats
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public DataSite Site
        {
            get; set;
        }

        public long? SiteID
        {
            get; set;
        }

        public System.Collections.Generic.List<DataTarget> Targets
        {
            get; set;
        }

        public string Title
        {
            get; set;
        }

        public long TotalBias
        {
            get; set;
        }

        public long TotalDark
        {
            get; set;
        }

        public long TotalFlat
        {
            get; set;
        }

        #region Contructors

        public DataNight()
        {
            this.Date = DateTime.MinValue;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Site and Equipment are deep-copied, but the four lists are copied by reference, so
        /// adding to a clone's Targets also changes the original's list.
        /// </summary>
        public DataNight Clone()
        {
            DataNight value = (DataNight)this.MemberwiseClone();

            value.Site = null;
            if (this.Site is not null)
            {
                value.Site = this.Site.Clone();
            }

            value.Equipment = null;
            if (this.Equipment is not null)
            {
                value.Equipment = this.Equipment.Clone();
            }

            return value;
        }

        /// <summary>
        /// Site and equipment are each created only when their flag is set and their foreign key is
        /// not null. countFileInfo requires the query to provide the TOTALBIAS, TOTALDARK and
        /// TOTALFLAT aggregate columns; the nested callers in this file never pass it, so it is
        /// used only when a night is read directly.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool siteInfo = false, bool equipmentInfo = false, bool countFileInfo = false)
        {
            this.Date = reader["NIG_DATE"].FromDbDate();
            this.ID = reader["NIG_ID"].FromDbLong();
            this.Title = reader["NIG_TITLE"].FromDbString();
            this.Description = reader["NIG_DESCRIPTION"].FromDbString();
            this.SiteID = reader["SIT_ID"].FromDbLongNullable();
            this.EquipmentID = reader["EQU_ID"].FromDbLongNullable();

            if (siteInfo)
            {
                if (this.SiteID.HasValue)
                {
                    this.Site = new DataSite();
                    this.Site.Initialize(reader);
                }
            }

            if (equipmentInfo)
            {
                if (this.EquipmentID.HasValue)
                {
                    this.Equipment = new DataEquipment();
                    this.Equipment.Initialize(reader);
                }
            }

            if (countFileInfo)
            {
                this.TotalBias = reader["TOTALBIAS"].FromDbLong();
                this.TotalDark = reader["TOTALDARK"].FromDbLong();
                this.TotalFlat = reader["TOTALFLAT"].FromDbLong();
            }
        }

        #endregion
    }

    /// <summary>
    /// Aggregate totals and exposure times for a set of nights, read from one summary row.
    /// </summary>
    public sealed class DataNightSummary
    {
        public long TimeLight
        {
            get; set;
        }

        public long TimeMosaic
        {
            get; set;
        }

        public long TimeStacked
        {
            get; set;
        }

        public long TimeVideo
        {
            get; set;
        }

        public long TotalBias
        {
            get; set;
        }

        public long TotalDark
        {
            get; set;
        }

        public long TotalFlat
        {
            get; set;
        }

        public long TotalLight
        {
            get; set;
        }

        public long TotalMosaic
        {
            get; set;
        }

        public long TotalNight
        {
            get; set;
        }

        public long TotalStacked
        {
            get; set;
        }

        #region Public methods

        public DataNightSummary Clone()
        {
            return (DataNightSummary)this.MemberwiseClone();
        }

        /// <summary>
        /// Every column goes through FromDbLongStrict, unlike the FromDbLong used for entity rows.
        /// So the summary query must return all eleven aggregate columns under exactly these
        /// aliases.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            this.TotalBias = reader["TOTALBIAS"].FromDbLongStrict();
            this.TotalDark = reader["TOTALDARK"].FromDbLongStrict();
            this.TotalFlat = reader["TOTALFLAT"].FromDbLongStrict();
            this.TotalLight = reader["TOTALLIGHT"].FromDbLongStrict();
            this.TotalMosaic = reader["TOTALMOSAIC"].FromDbLongStrict();
            this.TotalStacked = reader["TOTALSTACKED"].FromDbLongStrict();
            this.TotalNight = reader["TOTALNIGHT"].FromDbLongStrict();

            this.TimeLight = reader["POSELIGHT"].FromDbLongStrict();
            this.TimeMosaic = reader["POSEMOSAIC"].FromDbLongStrict();
            this.TimeStacked = reader["POSESTACKED"].FromDbLongStrict();
            this.TimeVideo = reader["POSEVIDEO"].FromDbLongStrict();
        }

        #endregion
    }

    /// <summary>
    /// Groups summary items for one target. ID is read as a string from an ID alias, not from
    /// TAR_ID.
    /// </summary>
    public sealed class DataNightTargetSummary
    {
        public string ID
        {
            get; set;
        }
        public System.Collections.Generic.List<DataNightTargetSummaryItem> Poses
        {
            get; set;
        }

        public string Target
        {
            get; set;
        }

        #region Constructors

        /// <summary>
        /// Poses starts as an empty list, so callers can add items without a null check.
        /// </summary>
        public DataNightTargetSummary()
        {
            this.Poses = new System.Collections.Generic.List<DataNightTargetSummaryItem>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Unlike the other clones, this one rebuilds its list: each item is cloned into a new
        /// list, so changes to the clone's Poses leave the original untouched.
        /// </summary>
        public DataNightTargetSummary Clone()
        {
            DataNightTargetSummary value = (DataNightTargetSummary)this.MemberwiseClone();
            value.Poses = new System.Collections.Generic.List<DataNightTargetSummaryItem>();
            foreach(DataNightTargetSummaryItem item in this.Poses)
            {
                value.Poses.Add(item.Clone());
            }

            return value;
        }

        /// <summary>
        /// Fills only ID and Target; Poses is left as it is, so items must be read and added
        /// separately.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            this.ID = reader["ID"].FromDbString();
            this.Target = reader["TAR_NAME"].FromDbString();
        }

        #endregion
    }

    public sealed class DataNightTargetSummaryItem
    {
        public long CountDark
        {
            get; set;
        }

        public long CountLight
        {
            get; set;
        }

        public long CountMosaic
        {
            get; set;
        }

        public long CountStacked
        {
            get; set;
        }

        public long CountVideo
        {
            get; set;
        }

        public DataFilter Filter
        {
            get; set;
        }

        public string FilterID
        {
            get; set;
        }

        /// <summary>
        /// Derived from CountVideo: a value of 3 gives true, 0 gives false. It is not stored and is
        /// not set by Initialize.
        /// </summary>
        public bool IsVideo
        {
            get
            {
                return this.CountVideo > 0;
            }
        }

        public long Time
        {
            get; set;
        }

        #region Constructors

        /// <summary>
        /// These assignments match the default long value of zero, so an item that is never
        /// initialized reports all counts as 0 and IsVideo as false.
        /// </summary>
        public DataNightTargetSummaryItem()
        {
            this.CountDark = 0;
            this.CountLight = 0;
            this.CountMosaic = 0;
            this.CountStacked = 0;
            this.CountVideo = 0;
        }

        #endregion

        #region Public methods

        public DataNightTargetSummaryItem Clone()
        {
            DataNightTargetSummaryItem value = (DataNightTargetSummaryItem)this.MemberwiseClone();

            value.Filter = null;
            if (this.Filter is not null)
            {
                value.Filter = this.Filter.Clone();
            }

            return value;
        }

        /// <summary>
        /// Unlike the file classes, the filter check here uses IsNullOrWhiteSpace, so an empty or
        /// blank FILCODE also skips the filter. The nested filter is read through
        /// InitializeSummary, with the FILCODE and FILNAME aliases.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool filterInfo = false)
        {
            this.Time = reader["FILETIME"].FromDbLongStrict();
            this.CountDark = reader["TOTALDARK"].FromDbLongStrict();
            this.CountLight = reader["TOTALLIGHT"].FromDbLongStrict();
            this.CountMosaic = reader["TOTALMOSAIC"].FromDbLongStrict();
            this.CountStacked = reader["TOTALSTACKED"].FromDbLongStrict();
            this.CountVideo = reader["TOTALVIDEO"].FromDbLongStrict();
            this.FilterID = reader["FILCODE"].FromDbString();

            if (filterInfo && !string.IsNullOrWhiteSpace(this.FilterID))
            {
                this.Filter = new DataFilter();
                this.Filter.InitializeSummary(reader);
            }
        }

        #endregion
    }

    public sealed class DataParameter
    {
        public string ID
        {
            get; set;
        }

        public string Value
        {
            get; set;
        }

        #region Public method

        /// <summary>
        /// Both members are strings, so the shallow copy is already independent.
        /// </summary>
        public DataParameter Clone()
        {
            return (DataParameter)this.MemberwiseClone();
        }

        /// <summary>
        /// Holds a key and value pair; both are read as text, and any conversion is left to the
        /// caller.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            this.ID = reader["PAR_ID"].FromDbString();
            this.Value = reader["PAR_VALUE"].FromDbString();
        }

        #endregion
    }

    public sealed class DataResult
    {
        public DateTime? Date
        {
            get; set;
        }

        public string File
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public DataNight Night
        {
            get; set;
        }

        public long? NightID
        {
            get; set;
        }

        public string Target
        {
            get; set;
        }

        #region Public methods

        /// <summary>
        /// Night is deep-copied, which in turn deep-copies its Site and Equipment.
        /// </summary>
        public DataResult Clone()
        {
            DataResult value = (DataResult)this.MemberwiseClone();

            value.Night = null;
            if (this.Night is not null)
            {
                value.Night = this.Night.Clone();
            }

            return value;
        }

        /// <summary>
        /// Night is built only when NIG_ID is present, and always with every nested flag false. So
        /// only the night's own columns are needed, never site, equipment or count columns.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool nightInfo = false)
        {
            this.File = reader["RES_FILE"].FromDbString();
            this.ID = reader["RES_ID"].FromDbLong();
            this.NightID = reader["NIG_ID"].FromDbLongNullable();
            this.Target = reader["RES_TARGET"].FromDbString();
            this.Date = reader["RES_DATE"].FromDbDateNullable();

            if (nightInfo)
            {
                if (this.NightID.HasValue)
                {
                    this.Night = new DataNight();
                    this.Night.Initialize(reader, false, false, false);
                }
            }
        }

        #endregion
    }

    public sealed class DataSite
    {
        public string Description
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public double Latitude
        {
            get; set;
        }

        public double Longitude
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        #region Public methods

        /// <summary>
        /// Every member is a value type or a string, so the memberwise copy needs no further work.
        /// </summary>
        public DataSite Clone()
        {
            return (DataSite)this.MemberwiseClone();
        }

        /// <summary>
        /// Latitude and longitude are read through FromDbDouble; the other members come from
        /// SIT_ID, SIT_NAME and SIT_DESCRIPTION.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            this.ID = reader["SIT_ID"].FromDbLong();
            this.Name = reader["SIT_NAME"].FromDbString();
            this.Description = reader["SIT_DESCRIPTION"].FromDbString();
            this.Latitude = reader["SIT_LAT"].FromDbDouble();
            this.Longitude = reader["SIT_LON"].FromDbDouble();
        }

        #endregion
    }

    /// <summary>
    /// Only properties marked DataMember take part in data-contract serialization; Clone and
    /// Initialize are ordinary methods and are not serialized.
    /// </summary>
    [DataContract]
    public sealed class DataStatistics
    {
        [DataMember]
        public long Biases
        {
            get; set;
        }

        [DataMember]
        public long Darks
        {
            get; set;
        }

        [DataMember]
        public bool DefaultEquipement
        {
            get; set;
        }

        [DataMember]
        public bool DefaultSeestar
        {
            get; set;
        }

        [DataMember]
        public long Equipements
        {
            get; set;
        }

        [DataMember]
        public long Filters
        {
            get; set;
        }

        [DataMember]
        public long Flats
        {
            get; set;
        }

        [DataMember]
        public long GlobalBiases
        {
            get; set;
        }

        [DataMember]
        public long GlobalDarks
        {
            get; set;
        }

        [DataMember]
        public long Lights
        {
            get; set;
        }

        [DataMember]
        public long Mosaics
        {
            get; set;
        }

        [DataMember]
        public long Nights
        {
            get; set;
        }

        [DataMember]
        public long Results
        {
            get; set;
        }

        [DataMember]
        public long Sites
        {
            get; set;
        }

        [DataMember]
        public long Videos
        {
            get; set;
        }

        #region Public methods

        public DataStatistics Clone()
        {
            return (DataStatistics)this.MemberwiseClone();
        }

        /// <summary>
        /// Each of the fifteen properties is filled from one aggregate column in a single row. The
        /// query must therefore return every alias listed here.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            this.Biases = reader["BIASES"].FromDbLong();
            this.Darks = reader["DARKS"].FromDbLong();
            this.DefaultEquipement = reader["DEFAULTEQ"].FromDbBool();
            this.DefaultSeestar = reader["DEFAULTSEE"].FromDbBool();
            this.Equipements = reader["EQUIPMENTS"].FromDbLong();
            this.Flats = reader["FLATS"].FromDbLong();
            this.Lights = reader["LIGHTS"].FromDbLong();
            this.Mosaics = reader["MOSAICS"].FromDbLong();
            this.Videos = reader["VIDEOS"].FromDbLong();
            this.Filters = reader["FILTERS"].FromDbLong();
            this.GlobalBiases = reader["GLOBBIAS"].FromDbLong();
            this.GlobalDarks = reader["GLOBDARKS"].FromDbLong();
            this.Nights = reader["NIGHTS"].FromDbLong();
            this.Results = reader["RESULTS"].FromDbLong();
            this.Sites = reader["SITES"].FromDbLong();
        }

        #endregion
    }

    /// <summary>
    /// Lights and Mosaics are not filled by Initialize and stay null until assigned elsewhere.
    /// </summary>
    public sealed class DataTarget
    {
        public DataNight Night
        {
            get; set;
        }

        public long NightID
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public System.Collections.Generic.List<DataFileLight> Lights
        {
            get; set;
        }

        public System.Collections.Generic.List<DataFileMosaic> Mosaics
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        #region Public methods

        /// <summary>
        /// Only Night is deep-copied; the Lights and Mosaics lists stay shared with the original.
        /// </summary>
        public DataTarget Clone()
        {
            DataTarget value = (DataTarget)this.MemberwiseClone();

            value.Night = null;
            if (this.Night is not null)
            {
                value.Night = this.Night.Clone();
            }

            return value;
        }

        /// <summary>
        /// Unlike DataResult, a Night is created whenever nightInfo is set, without checking
        /// NIG_ID. Its count columns are never read, because countFileInfo is left at its default
        /// of false.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool nightInfo = false, bool siteInfo = false, bool equipmentInfo = false)
        {
            this.ID = reader["TAR_ID"].FromDbLong();
            this.Name = reader["TAR_NAME"].FromDbString();
            this.NightID = reader["NIG_ID"].FromDbLong();

            if (nightInfo)
            {
                this.Night = new DataNight();
                this.Night.Initialize(reader, siteInfo, equipmentInfo);
            }
        }

        #endregion
    }

    /// <summary>
    /// Has no Clone method. ID is read from TAR_ID as a string here, whereas DataTarget reads the
    /// same column as a long.
    /// </summary>
    public sealed class DataTargetInfo
    {
        public long? CatalogID
        {
            get; set;
        }

        public string CatalogName
        {
            get; set;
        }

        public string ID
        {
            get; set;
        }

        #region Public methods

        public void Initialize(SQLiteDataReader reader)
        {
            this.CatalogID = reader["CAT_ID"].FromDbLongNullable();
            this.CatalogName = reader["CAT_DIR"].FromDbString();
            this.ID = reader["TAR_ID"].FromDbString();
        }

        #endregion
    }
    public sealed class DataEquipment
    {
        public string Camera
        {
            get; set;
        }

        public bool Default
        {
            get; set;
        }

        public bool DefaultSeestar
        {
            get; set;
        }

        public string Guide
        {
            get; set;
        }

        public string GuideCamera
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public string Mount
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public string System
        {
            get; set;
        }

        public string Tube
        {
            get; set;
        }

        #region Public methods

        /// <summary>
        /// All members are strings, bools or a long, so a memberwise copy is complete.
        /// </summary>
        public DataEquipment Clone()
        {
            return (DataEquipment)this.MemberwiseClone();
        }

        /// <summary>
        /// Reads the EQU_* columns; this is reached from nights and global calibration files only
        /// after they find a non-null EQU_ID.
        /// </summary>
        public void Initialize(SQLiteDataReader reader)
        {
            this.ID = reader["EQU_ID"].FromDbLong();
            this.Name = reader["EQU_NAME"].FromDbString();
            this.Tube = reader["EQU_TUBE"].FromDbString();
            this.Camera = reader["EQU_CAMERA"].FromDbString();
            this.Guide = reader["EQU_GUIDE"].FromDbString();
            this.GuideCamera = reader["EQU_GUIDECAMERA"].FromDbString();
            this.Mount = reader["EQU_MOUNT"].FromDbString();
            this.System = reader["EQU_SYSTEM"].FromDbString();
            this.Default = reader["EQU_DEFAULT"].FromDbBool();
            this.DefaultSeestar = reader["EQU_DEFAULTSEESTAR"].FromDbBool();
        }

        #endregion
    }

    public sealed class DataFileBias
    {
        public string File
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public DataNight Night
        {
            get; set;
        }

        public long NightID
        {
            get; set;
        }

        #region Public methods

        /// <summary>
        /// Night is deep-copied; File, ID and NightID are copied directly.
        /// </summary>
        public DataFileBias Clone()
        {
            DataFileBias value = (DataFileBias)this.MemberwiseClone();

            value.Night = null;
            if (this.Night is not null)
            {
                value.Night = this.Night.Clone();
            }

            return value;
        }

        /// <summary>
        /// The night is created whenever nightInfo is true. siteInfo and equipmentInfo are passed
        /// on to it and have no effect without nightInfo.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool nightInfo = false, bool siteInfo = false, bool equipmentInfo = false)
        {
            this.File = reader["BIA_FILE"].FromDbString();
            this.ID = reader["BIA_ID"].FromDbLong();
            this.NightID = reader["NIG_ID"].FromDbLong();

            if (nightInfo)
            {
                this.Night = new DataNight();
                this.Night.Initialize(reader, siteInfo, equipmentInfo);
            }
        }

        #endregion
    }

    public sealed class DataFileDark
    {
        public string File
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public DataNight Night
        {
            get; set;
        }

        public long NightID
        {
            get; set;
        }

        public long? Time
        {
            get; set;
        }

        #region Public methods

        public DataFileDark Clone()
        {
            DataFileDark value = (DataFileDark)this.MemberwiseClone();

            value.Night = null;
            if (this.Night is not null)
            {
                value.Night = this.Night.Clone();
            }

            return value;
        }

        /// <summary>
        /// Same pattern as bias files, with the extra nullable DAR_TIME column.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool nightInfo = false, bool siteInfo = false, bool equipmentInfo = false)
        {
            this.File = reader["DAR_FILE"].FromDbString();
            this.ID = reader["DAR_ID"].FromDbLong();
            this.Time = reader["DAR_TIME"].FromDbLongNullable();
            this.NightID = reader["NIG_ID"].FromDbLong();

            if (nightInfo)
            {
                this.Night = new DataNight();
                this.Night.Initialize(reader, siteInfo, equipmentInfo);
            }
        }

        #endregion
    }

    public sealed class DataFileFlat
    {
        public string Binning
        {
            get; set;
        }

        public string File
        {
            get; set;
        }

        public DataFilter Filter
        {
            get; set;
        }

        public string FilterID
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public DataNight Night
        {
            get; set;
        }

        public long NightID
        {
            get; set;
        }

        #region Public methods

        /// <summary>
        /// Both Night and Filter are deep-copied here, unlike the light and mosaic clones, which
        /// keep sharing their Filter.
        /// </summary>
        public DataFileFlat Clone()
        {
            DataFileFlat value = (DataFileFlat)this.MemberwiseClone();

            value.Night = null;
            if (this.Night is not null)
            {
                value.Night = this.Night.Clone();
            }

            value.Filter = null;
            if (this.Filter is not null)
            {
                value.Filter = this.Filter.Clone();
            }

            return value;
        }

        /// <summary>
        /// The filter is created only when filterInfo is set and FIL_CODE is present. The night is
        /// created on nightInfo alone and carries siteInfo and equipmentInfo down to site and
        /// equipment.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool filterInfo = false, bool nightInfo = false, bool siteInfo = false, bool equipmentInfo = false)
        {
            this.Binning = reader["FLA_BINNING"].FromDbString();
            this.File = reader["FLA_FILE"].FromDbString();
            this.ID = reader["FLA_ID"].FromDbLong();
            this.NightID = reader["NIG_ID"].FromDbLong();
            this.FilterID = reader["FIL_CODE"].FromDbString();

            if (filterInfo && this.FilterID is not null)
            {
                this.Filter = new DataFilter();
                this.Filter.Initialize(reader);
            }

            if (nightInfo)
            {
                this.Night = new DataNight();
                this.Night.Initialize(reader, siteInfo, equipmentInfo);
            }
        }

        #endregion
    }

    public sealed class DataFileLight
    {
        public string Binning
        {
            get; set;
        }

        public string File
        {
            get; set;
        }

        public DataFilter Filter
        {
            get; set;
        }

        public string FilterID
        {
            get; set;
        }

        public long? Gain
        {
            get; set;
        }

        public long ID
        {
            get; set;
        }

        public bool Ignore
        {
            get; set;
        }

        public long? ISO
        {
            get; set;
        }

        public long? Stack
        {
            get; set;
        }

        public bool Stacked
        {
            get; set;
        }

        public DataTarget Target
        {
            get; set;
        }

        public long TargetID
        {
            get; set;
        }

        public long? Temperature
        {
            get; set;
        }

        public long? Time
        {
            get; set;
        }

        #region Public methods

        /// <summary>
        /// Only Target is deep-copied; Filter stays shared with the original.
        /// </summary>
        public DataFileLight Clone()
        {
            DataFileLight value = (DataFileLight)this.MemberwiseClone();

            value.Target = null;
            if (this.Target is not null)
            {
                value.Target = this.Target.Clone();
            }

            return value;
        }

        /// <summary>
        /// Reads the LIG_* columns plus TAR_ID and FIL_CODE. Filter depends on filterInfo and a
        /// present FIL_CODE. Target depends on targetInfo, and the night, site and equipment flags
        /// reach DataTarget only through it.
        /// </summary>
        public void Initialize(SQLiteDataReader reader, bool filterInfo = false, bool targetInfo = false,
            bool nightInfo = false, bool siteInfo = false, bool equipmentInfo = false)
        {
            this.Binning = reader["LIG_BINNING"].FromDbString();
            this.File = reader["LIG_FILE"].FromDbString();
            this.Gain = reader["LIG_GAIN"].FromDbLongNullable();
            this.ID = reader["LIG_ID"].FromDbLong();
            this.Ignore = reader["LIG_IGNORE"].FromDbBool();
            this.ISO = reader["LIG_ISO"].FromDbLongNullable();
            this.Stack = reader["LIG_STACK"].FromDbLongNullable();
            this.Stacked = reader["LIG_STACKED"].FromDbBool();
            this.Temperature = reader["LIG_TEMP"].FromDbLongNullable();
            this.Time = reader["LIG_TIME"].FromDbLongNullable();
            this.TargetID = reader["TAR_ID"].FromDbLong();
            this.FilterID = reader["FIL_CODE"].FromDbString();

            if (filterInfo && this.FilterID is not null)
            {
                this.Filter = new DataFilter();
                this.Filter.Initialize(reader);
            }

            if (targetInfo)
            {
                this.Target = new DataTarget();
                this.Target.Initialize(reader, nightInfo, siteInfo, equipmentInfo);
            }
        }

        #endregion
    }
}
