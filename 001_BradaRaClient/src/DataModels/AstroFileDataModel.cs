/*
 * Describes one astro image file by reading metadata from its name or, failing that, its folder
 * path: frame type, exposure, binning, filter, gain, ISO, capture date and temperature. A name
 * with four or more underscore-separated tokens is parsed token by token; a shorter name falls
 * back to ParseNoAsiair, which reads the type and date from folder names. IsValid becomes true
 * once a type is recognised, and containers keep only valid files. CompareTo orders by capture
 * date when both files have one, and otherwise by exposure time.
 */
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BradaRa.Client.DataModels
{
    public sealed class AstroFileDataModel : BaseDataModel<String>, IComparable<AstroFileDataModel>
    {
        #region Members

        /// <summary>
        /// Null, or Unknow for binning, means the value was not found in the name.
        /// </summary>
        private BinningTypes? _binning;
        private DateTime? _date;
        private AstroFilterDataModel _filter;
        private Int32? _gain;
        private Int32? _iso;
        private PoseDataModel _pose;
        private SourceTypes _type;
        private Single? _temperature;

        #endregion

        #region Properties

        public BinningTypes? Binning => _binning;

        public DateTime? Date => _date;

        public String FileDirectory => Path.GetDirectoryName(_data);

        public String Filename => _data;

        public AstroFilterDataModel Filter => _filter;

        public Int32? Gain => _gain;

        public Boolean IsFits
        {
            get
            {
                var ext = Path.GetExtension(_data).ToLower().Trim();
                if (ext == ".fit" || ext == ".fits")
                {
                    return true;
                }
                return false;
            }
        }

        public Int32? ISO => _iso;

        /// <summary>
        /// A parse that stops before setting a type leaves Unknow, so the file is treated as
        /// invalid.
        /// </summary>
        public Boolean IsValid => _type != SourceTypes.Unknow;

        public String Name => Path.GetFileName(_data);

        public String NameWithoutExtension => Path.GetFileNameWithoutExtension(_data);

        public PoseDataModel Pose => _pose;

        public SourceTypes SourceType => _type;

        public Single? Temperature
        {
            get => _temperature;
            set
            {
                if (_temperature != value)
                {
                    _temperature = value;
                    OnPropertyChanged("Temperature");
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// These defaults survive any parse that returns early: type Unknow, binning Unknow and a
        /// zero exposure.
        /// </summary>
        public AstroFileDataModel(String data)
            : base(data)
        {
            _type = SourceTypes.Unknow;
            _binning = BinningTypes.Unknow;
            _iso = null;
            _gain = null;
            _pose = new PoseDataModel(TimeSpan.Zero);
            Parse();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns 0 when either exposure is null, which is the case after a successful
        /// ParseNoAsiair. It compares dates only when both files have one, and otherwise falls back
        /// to exposure time.
        /// </summary>
        public Int32 CompareTo(AstroFileDataModel other)
        {
            if (Pose == null || other.Pose == null)
            {
                return 0;
            }

            if (Date.HasValue && other.Date.HasValue)
            {
                return Date.GetValueOrDefault().CompareTo(other.Date.GetValueOrDefault());
            }
            return Pose.Time.CompareTo(other.Pose.Time);
        }

        /// <summary>
        /// Looks for a token longer than three characters that starts with "bin",
        /// case-insensitively; for example "Bin2" gives Bin2. Numbers outside 1 to 6 are skipped
        /// and scanning continues.
        /// </summary>
        private BinningTypes? GetBinningFromFile(String[] split)
        {
            foreach (var ps in split)
            {
                var lower = ps.ToLower().Trim();
                if (lower.Length > 3)
                {
                    if (lower.Substring(0, 3) == "bin")
                    {
                        Int32 bin;
                        if (Int32.TryParse(ps.Substring(3), out bin))
                        {
                            switch (bin)
                            {
                                case 1:
                                    return BinningTypes.Bin1;

                                case 2:
                                    return BinningTypes.Bin2;

                                case 3:
                                    return BinningTypes.Bin3;

                                case 4:
                                    return BinningTypes.Bin4;

                                case 5:
                                    return BinningTypes.Bin5;

                                case 6:
                                    return BinningTypes.Bin6;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The first token of exactly 15 characters, with a hyphen after its first character, that
        /// parses as eight date digits, a hyphen and six time digits.
        /// </summary>
        private DateTime? GetDateFromFile(String[] split)
        {
            foreach (var ps in split)
            {
                var lower = ps.ToLower().Trim();
                if (lower.Length == 15 && ps.IndexOf('-') > 0)
                {
                    if (DateTime.TryParseExact(lower, "yyyyMMdd-HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                    {
                        return dt;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each token is compared case-insensitively against every configured filter code, and the
        /// first token in name order that matches wins.
        /// </summary>
        private AstroFilterDataModel GetFilterFromFile(String[] split)
        {
            foreach (var ps in split)
            {
                var code = ps.ToLower().Trim();
                var filter = MainViewModel.Instance.Source.Settings.Filters.Where(p => p.Code.ToLower() == code).FirstOrDefault();
                if (filter != null)
                {
                    return filter;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: "gain120" gives 120; a bare "gain" fails the length check and is skipped.
        /// </summary>
        private Int32? GetGainFromFile(String[] split)
        {
            foreach (var ps in split)
            {
                var lower = ps.ToLower().Trim();
                if (lower.Length > 4)
                {
                    if (lower.Substring(0, 4) == "gain")
                    {
                        Int32 gain;
                        if (Int32.TryParse(lower.Substring(4), out gain))
                        {
                            return gain;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// "isoauto" is checked first and maps to 0; otherwise a token such as "iso800" gives 800.
        /// </summary>
        private Int32? GetIsoFromFile(String[] split)
        {
            foreach (var ps in split)
            {
                var lower = ps.ToLower().Trim();
                if (lower == "isoauto")
                {
                    return 0;
                }
                if (lower.Length > 3)
                {
                    if (lower.Substring(0, 3) == "iso")
                    {
                        Int32 iso;
                        if (Int32.TryParse(lower.Substring(3), out iso))
                        {
                            return iso;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Needs a token longer than three characters whose last character is an uppercase 'C'; the
        /// rest is parsed with the invariant culture. Example: "-10.0C" gives -10.0, while "-5C" is
        /// too short.
        /// </summary>
        private Single? GetTemperatureFromFile(String[] split)
        {
            foreach (var ps in split)
            {
                if (ps.Length > 3)
                {
                    if (ps.LastIndexOf('C') == ps.Length - 1)
                    {
                        Single temp;
                        if (Single.TryParse(ps.Substring(0, ps.Length - 1), CultureInfo.InvariantCulture, out temp))
                        {
                            return temp;
                        }
                    }
                }
            }
            return null;
        }

        private void Parse()
        {
            var filename = Path.GetFileNameWithoutExtension(_data);
            var split = filename.Split('_');
            // Fewer than four tokens means the name is not in the expected layout, so the type and
            // date are read from the path instead.
            if (split.Length < 4)
            {
                ParseNoAsiair();
                return;
            }

            // The first token decides the type; any other value returns at once, leaving the file
            // invalid.
            var type = split[0].ToLower();
            switch (type)
            {
                case "bias":
                    _type = SourceTypes.Bias;
                    break;

                case "dark":
                    _type = SourceTypes.Dark;
                    break;

                case "flat":
                    _type = SourceTypes.Flat;
                    break;

                case "light":
                    _type = SourceTypes.Light;
                    break;

                default:
                    return;
            }

            Boolean isMicro = false;
            Boolean isMilli = false;
            // Light names carry one extra token before the exposure, so their exposure is the
            // third token, while for the other types it is the second.
            String poseS = _type == SourceTypes.Light ? split[2].ToLower() : split[1].ToLower();
            // The unit suffix must follow at least one character. Examples: "500us" becomes 500
            // microseconds, "20ms" becomes 20 milliseconds, and "300s" becomes 300 seconds, since
            // in that case every 's' is removed.
            if (poseS.IndexOf("us") > 0)
            {
                isMicro = true;
                poseS = poseS.Replace("us", "");
            }
            else if (poseS.IndexOf("ms") > 0)
            {
                isMilli = true;
                poseS = poseS.Replace("ms", "");
            }
            else
            {
                poseS = poseS.Replace("s", "");
            }

            Single poseV;
            // An unparsable exposure returns here with the type already set, so the file stays
            // valid with a zero exposure, binning Unknow, and no other metadata.
            if (!Single.TryParse(poseS, CultureInfo.InvariantCulture, out poseV))
            {
                return;
            }
            if (isMicro)
            {
                _pose = new PoseDataModel(TimeSpan.FromMicroseconds(poseV));
            }
            else if (isMilli)
            {
                _pose = new PoseDataModel(TimeSpan.FromMilliseconds(poseV));
            }
            else
            {
                _pose = new PoseDataModel(TimeSpan.FromSeconds(poseV));
            }

            // Each helper scans every token independently, so the order of tokens after the
            // exposure does not matter.
            _binning = GetBinningFromFile(split);
            _filter = GetFilterFromFile(split);
            _gain = GetGainFromFile(split);
            _iso = GetIsoFromFile(split);
            _date = GetDateFromFile(split);
            _temperature = GetTemperatureFromFile(split);
        }

        private void ParseNoAsiair()
        {
            String date;
            String type;

            // Reads the type and date from folder names by counting backwards from the file name;
            // ElementAtOrDefault yields null when a position falls before the start of the path.
            var pathParts = _data.Split('\\');
            // Light files use deeper layouts. When the parent folder has three hyphen parts, as in
            // "Light\A\B\yyyy-MM-dd\f.fit", the date is the parent and the type sits three folders
            // above it. Otherwise the layout is "Light\A\B\yyyy-MM-dd\C\f.fit".
            if (_data.ToLower().IndexOf("light") > 0)
            {
                var split = pathParts[pathParts.Length - 2].Split('-');
                if (split.Length == 3)
                {
                    date = pathParts[pathParts.Length - 2];
                    type = pathParts.ElementAtOrDefault(pathParts.Length - 4)?.ToLower();
                }
                else
                {
                    date = pathParts.ElementAtOrDefault(pathParts.Length - 3);
                    type = pathParts.ElementAtOrDefault(pathParts.Length - 5)?.ToLower();
                }
            }
            else
            {
                // Other types use "Type\yyyy-MM-dd\file": the date is the parent folder and the
                // type is the grandparent.
                date = pathParts[pathParts.Length - 2];
                type = pathParts.ElementAtOrDefault(pathParts.Length - 3)?.ToLower();
            }

            switch (type)
            {
                case "bias":
                    _type = SourceTypes.Bias;
                    break;

                case "dark":
                    _type = SourceTypes.Dark;
                    break;

                case "flat":
                    _type = SourceTypes.Flat;
                    break;

                case "light":
                    _type = SourceTypes.Light;
                    break;

                default:
                    return;
            }

            // A date that fails to parse returns with the type already set, so the file is valid
            // but keeps the constructor defaults.
            if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dat))
            {
                return;
            }
            _date = dat;
            // On success the exposure is null, so CompareTo returns 0 for this file against any
            // other.
            _pose = null;
            _binning = null;
            _filter = null;
            _gain = null;
            _iso = null;
            _temperature = null;
        }

        #endregion
    }
}
