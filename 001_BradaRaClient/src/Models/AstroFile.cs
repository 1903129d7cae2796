/*
 * Reads capture metadata for an astronomy image or video from its file name and path: frame type,
 * target, exposure in milliseconds, filter, gain, ISO, binning, temperature, date and stack count.
 * The constructor only records the path, the naming mode and an optional filter list, and nothing
 * is parsed until Initialize is awaited. Initialize picks one parser from the mode, or from the
 * path and token count under AutoDetect. Each parser splits the name into tokens and fills the
 * public properties through the Get*FromFile helpers, and a parser that cannot recognise the frame
 * type falls back to ParseUnknow, which guesses from keywords in the whole path.
 */
using BradaRa.Client.DataModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BradaRa.Client.Models
{
    public enum AstroFileModes
    {
        AutoDetect,
        /// <summary>
        /// Auto has the same underlying value as AutoDetect, so both route Initialize to
        /// ParseAutoDetect.
        /// </summary>
        Auto = AutoDetect,
        ASIAirStandard,
        ASIAirPlan,
        SeestarVideo,
        SeestarImage
    }

    public sealed class AstroFile
    {
        #region Fields

        private string _filename;
        /// <summary>
        /// Known filter names; when null, filter detection is skipped and Filter is never set by a
        /// parser.
        /// </summary>
        private string[] _filters;
        /// <summary>
        /// Naming convention fixed at construction and read only by Initialize.
        /// </summary>
        private AstroFileModes _mode;

        #endregion

        #region Properties

        public string Binning
        {
            get;
            set;
        }

        public DateTime? Date
        {
            get;
            set;
        }

        public string FileDirectory
        {
            get
            {
                return Path.GetDirectoryName(_filename);
            }
        }

        public string Filename
        {
            get { return _filename; }
        }

        public string Filter
        {
            get;
            set;
        }

        public long? Gain
        {
            get;
            set;
        }

        public long? ISO
        {
            get;
            set;
        }

        public bool IsStacked
        {
            get;
            set;
        }

        /// <summary>
        /// True once a parser has assigned any frame type other than SourceTypes.Unknow, so it is
        /// false before Initialize and after a failed guess.
        /// </summary>
        public bool IsValid
        {
            get { return SourceType != SourceTypes.Unknow; }
        }

        public string Name
        {
            get
            {
                return Path.GetFileName(_filename);
            }
        }

        public string NameWithoutExtension
        {
            get
            {
                return Path.GetFileNameWithoutExtension(_filename);
            }
        }

        /// <summary>
        /// Exposure length in whole milliseconds for images, or the video length for videos; it
        /// stays null when no exposure could be read.
        /// </summary>
        public long? Pose
        {
            get;
            set;
        }

        public SourceTypes SourceType
        {
            get;
            set;
        }

        /// <summary>
        /// Number of stacked frames, read only from Seestar names whose first token is "stacked".
        /// </summary>
        public long? Stack
        {
            get;
            set;
        }

        public string Target
        {
            get;
            set;
        }

        public long? Temperature
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// filters lists the known filter names used for case-insensitive matching. Every metadata
        /// property starts null and SourceType starts as Unknow until Initialize runs.
        /// </summary>
        public AstroFile(string filename, AstroFileModes mode, string[] filters = null)
        {
            _filename = filename;
            _filters = filters;
            _mode = mode;
            SourceType = SourceTypes.Unknow;
            Binning = null;
            ISO = null;
            Gain = null;
            Pose = null;
            Temperature = null;
            IsStacked = false;
            Stack = null;
        }

        #endregion

        #region Methods.Public

        /// <summary>
        /// Must be awaited before the properties are read. Any mode other than the four explicit
        /// formats, which means AutoDetect or Auto, goes through ParseAutoDetect.
        /// </summary>
        public async Task Initialize()
        {
            if (_mode == AstroFileModes.ASIAirStandard)
            {
                await ParseASIAirStandard();
            }
            else if (_mode == AstroFileModes.ASIAirPlan)
            {
                await ParseASIAirPlan();
            }
            else if (_mode == AstroFileModes.SeestarVideo)
            {
                await ParseSeestarVideo();
            }
            else if (_mode == AstroFileModes.SeestarImage)
            {
                await ParseSeestarStandard();
            }
            else
            {
                await ParseAutoDetect();
            }
        }

        #endregion

        #region Methods.Private

        /// <summary>
        /// Returns "Bin1" to "Bin6" for the first token such as "bin2" or "BIN3". A token such as
        /// "bin7" or "binx" is skipped, and the search continues with the next token.
        /// </summary>
        private string GetBinningFromFile(string[] split)
        {
            foreach (var item in split)
            {
                string toCompare = item.ToLower().Trim();

                if (toCompare.Length > 3 && toCompare.Substring(0, 3) == "bin" && int.TryParse(item.Substring(3), out int result))
                {
                    switch (result)
                    {
                        case 1: return "Bin1";
                        case 2: return "Bin2";
                        case 3: return "Bin3";
                        case 4: return "Bin4";
                        case 5: return "Bin5";
                        case 6: return "Bin6";
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Matches the first token of exactly fifteen characters in the yyyyMMdd-HHmmss form,
        /// meaning eight digits, a dash and six digits. The length and dash checks screen tokens
        /// before the exact parse is attempted.
        /// </summary>
        private DateTime? GetDateFromFile(string[] split)
        {
            foreach (var item in split)
            {
                string toCompare = item.ToLower().Trim();

                if (toCompare.Length == 15 && item.IndexOf('-') > 0 && DateTime.TryParseExact(toCompare, "yyyyMMdd-HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Compares each lowercased, trimmed token with each known name lowercased, and returns the
        /// known name with its own casing. For example, the token "ha" returns "Ha" if _filters
        /// holds "Ha". Callers check _filters for null before calling.
        /// </summary>
        private string GetFilterFromFile(string[] split)
        {
            foreach (var item in split)
            {
                string toCompare = item.ToLower().Trim();
                var filter = _filters.Where((p) => p.ToLower() == toCompare).FirstOrDefault();

                if (filter != null)
                {
                    return filter;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the number after a "gain" prefix; for example, "Gain120" gives 120. The first
        /// matching token wins.
        /// </summary>
        private int? GetGainFromFile(string[] split)
        {
            foreach (var item in split)
            {
                string toCompare = item.ToLower().Trim();

                if (toCompare.Length > 4 && toCompare.Substring(0, 4) == "gain" && int.TryParse(toCompare.Substring(4), out int result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// "isoauto" maps to 0; otherwise a token such as "ISO800" gives 800.
        /// </summary>
        private int? GetIsoFromFile(string[] split)
        {
            foreach (var item in split)
            {
                string toCompare = item.ToLower().Trim();

                if (toCompare == "isoauto")
                {
                    return 0;
                }
                else if (toCompare.Length > 3 && toCompare.Substring(0, 3) == "iso" && int.TryParse(toCompare.Substring(3), out int result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the first token longer than three characters that ends in an uppercase C, and
        /// parses the rest as an invariant-culture float. For example, "-10.0C" gives -10.
        /// Convert.ToInt64 rounds to the nearest integer with ties to even, so "-2.5C" gives -2.
        /// Short tokens such as "10C" or "-5C" do not match.
        /// </summary>
        private long? GetTemperatureFromFile(string[] split)
        {
            foreach (var item in split)
            {
                if (item.Length > 3 && item.LastIndexOf('C') == item.Length - 1 && float.TryParse(item.Substring(0, item.Length - 1), CultureInfo.InvariantCulture, out float result))
                {
                    return Convert.ToInt64(result);
                }
            }

            return null;
        }

        /// <summary>
        /// ASIAIR plan names: token 0 is the frame type and token 1 is the target. ParseAutoDetect
        /// only calls this with eight or more tokens, and only when token 2 contains a dash.
        /// </summary>
        private async Task ParseASIAirPlan()
        {
            var split = NameWithoutExtension.Split('_');
            string type = split[0].ToLower();

            if (type == "bias")
            {
                SourceType = SourceTypes.Bias;
            }
            else if (type == "dark")
            {
                SourceType = SourceTypes.Dark;
            }
            else if (type == "flat")
            {
                SourceType = SourceTypes.Flat;
            }
            else if (type == "light")
            {
                SourceType = SourceTypes.Light;
            }
            else
            {
                await ParseUnknow();
                return;
            }

            Target = split[1];
            bool isInUS = false;
            bool isInMS = false;
            // The exposure is token 3 for light frames and token 2 for bias, dark and flat frames.
            string poseText = SourceType == SourceTypes.Light ? split[3].ToLower() : split[2].ToLower();

            // The unit suffix sets the scale: "us" means microseconds, "ms" means milliseconds,
            // and anything else is seconds with every "s" removed. IndexOf > 0 requires at least
            // one character before the suffix.
            if (poseText.IndexOf("us") > 0)
            {
                isInUS = true;
                poseText = poseText.Replace("us", "");
            }
            else if (poseText.IndexOf("ms") > 0)
            {
                isInMS = true;
                poseText = poseText.Replace("ms", "");
            }
            else
            {
                poseText = poseText.Replace("s", "");
            }

            string filter = null;
            if (_filters != null)
            {
                filter = GetFilterFromFile(split);
            }

            // An unreadable exposure ends parsing here: SourceType and Target remain set, but
            // Pose, Binning, Filter, Gain, ISO, Date and Temperature keep their previous values.
            if (!double.TryParse(poseText, CultureInfo.InvariantCulture, out double delay))
            {
                return;
            }

            // The cast truncates to whole milliseconds: "300s" gives 300000, "500ms" gives 500 and
            // "250us" gives 0.
            if (isInUS)
            {
                Pose = (long)TimeSpan.FromMicroseconds(delay).TotalMilliseconds;
            }
            else if (isInMS)
            {
                Pose = (long)TimeSpan.FromMilliseconds(delay).TotalMilliseconds;
            }
            else
            {
                Pose = (long)TimeSpan.FromSeconds(delay).TotalMilliseconds;
            }

            Binning = GetBinningFromFile(split);
            Filter = filter;
            Gain = GetGainFromFile(split);
            ISO = GetIsoFromFile(split);
            Date = GetDateFromFile(split);
            Temperature = GetTemperatureFromFile(split);
        }

        /// <summary>
        /// ASIAIR standard names, with any "_mosaic" removed before splitting. The steps match
        /// ParseASIAirPlan, except that the exposure is token 2 for light frames and token 1
        /// otherwise.
        /// </summary>
        private async Task ParseASIAirStandard(string[] split = null)
        {
            if (split == null)
            {
                split = NameWithoutExtension.Replace("_mosaic", "").Split('_');
            }

            string type = split[0].ToLower();

            if (type == "bias")
            {
                SourceType = SourceTypes.Bias;
            }
            else if (type == "dark")
            {
                SourceType = SourceTypes.Dark;
            }
            else if (type == "flat")
            {
                SourceType = SourceTypes.Flat;
            }
            else if (type == "light")
            {
                SourceType = SourceTypes.Light;
            }
            else
            {
                await ParseUnknow();
                return;
            }

            Target = split[1];
            bool isInUS = false;
            bool isInMS = false;
            string poseText = SourceType == SourceTypes.Light ? split[2].ToLower() : split[1].ToLower();

            if (poseText.IndexOf("us") > 0)
            {
                isInUS = true;
                poseText = poseText.Replace("us", "");
            }
            else if (poseText.IndexOf("ms") > 0)
            {
                isInMS = true;
                poseText = poseText.Replace("ms", "");
            }
            else
            {
                poseText = poseText.Replace("s", "");
            }

            string filter = null;
            if (_filters != null)
            {
                filter = GetFilterFromFile(split);
            }

            if (!double.TryParse(poseText, CultureInfo.InvariantCulture, out double delay))
            {
                return;
            }

            if (isInUS)
            {
                Pose = (long)TimeSpan.FromMicroseconds(delay).TotalMilliseconds;
            }
            else if (isInMS)
            {
                Pose = (long)TimeSpan.FromMilliseconds(delay).TotalMilliseconds;
            }
            else
            {
                Pose = (long)TimeSpan.FromSeconds(delay).TotalMilliseconds;
            }

            Binning = GetBinningFromFile(split);
            Filter = filter;
            Gain = GetGainFromFile(split);
            ISO = GetIsoFromFile(split);
            Date = GetDateFromFile(split);
            Temperature = GetTemperatureFromFile(split);
        }

        /// <summary>
        /// Checks the folder first. If the second path segment is MyWorks in any case, an .mp4 file
        /// is parsed as Seestar video, and other files use the Seestar image parser when the name
        /// has at least eight tokens. If the second segment is ASIAIR and the name has eight or
        /// more tokens, it is read as a plan name when token 2 has a dash after its first
        /// character, and as a standard name otherwise. If neither folder rule applies, the name
        /// alone decides.
        /// </summary>
        private async Task ParseAutoDetect()
        {
            // Splits on backslashes, so for "D:\MyWorks\M42\x.fit" path[1] is "MyWorks"; a path
            // written with forward slashes matches neither folder check.
            string[] path = _filename.Split('\\');
            string[] split = NameWithoutExtension.Split('_');
            string extension = Path.GetExtension(_filename).ToLower();

            if (path.Length > 2 && path[1].ToLower() == "MyWorks".ToLower())
            {
                if (extension == ".mp4")
                {
                    await ParseSeestarVideo();
                    return;
                }
                else
                {
                    if (split.Length >= 8)
                    {
                        await ParseSeestarStandard();
                        return;
                    }
                }
            }

            if (path.Length > 2 && path[1].ToLower() == "ASIAIR".ToLower())
            {
                if (split.Length >= 8 && split[2].IndexOf('-') > 0)
                {
                    await ParseASIAirPlan();
                    return;
                }
                else if (split.Length >= 8)
                {
                    await ParseASIAirStandard();
                    return;
                }
            }

            // Name-only rules apply in this order: a first token of "stacked", a second token of
            // "mosaic", or six tokens or fewer go to the Seestar parser, and eight or more tokens
            // go to the ASIAIR standard parser.
            if (split.Length >= 8 && split[0].ToLower() == "stacked")
            {
                await ParseSeestarStandard();
                return;
            }

            if (split.Length >= 8 && split[1].ToLower() == "mosaic")
            {
                await ParseSeestarStandard();
                return;
            }

            if (split.Length <= 6)
            {
                await ParseSeestarStandard();
                return;
            }

            if (split.Length >= 8)
            {
                await ParseASIAirStandard();
                return;
            }

            // Only a name with exactly seven tokens reaches this point. An .mp4 gets its video
            // length here, and then ParseUnknow guesses the frame type from the path.
            if (Pose == null && extension == ".mp4")
            {
                Pose = await Extensions.GetVideoLengthMilliseconds(_filename);
            }

            await ParseUnknow();
        }

        /// <summary>
        /// Seestar names start with "Light" or "Stacked", then have a stack count for stacked
        /// images, an optional "mosaic" token, the target and the exposure. For example,
        /// "Stacked_25_M31_10.0s_LP" gives IsStacked true, Stack 25, Target "M31" and Pose 10000.
        /// Binning is never set here.
        /// </summary>
        private async Task ParseSeestarStandard(string[] split = null)
        {
            if (split == null)
            {
                split = NameWithoutExtension.Split('_');
            }

            string type = split[0].ToLower();

            if (type == "light")
            {
                SourceType = SourceTypes.Light;
            }
            else if (type == "stacked")
            {
                SourceType = SourceTypes.Light;
                IsStacked = true;
            }
            else
            {
                await ParseUnknow();
                return;
            }

            // Guards the index arithmetic below: a light name needs at least three tokens and a
            // stacked name needs at least four.
            if (split.Length < (IsStacked ? 4 : 3))
            {
                await ParseUnknow();
                return;
            }

            int correction = 0;
            if (IsStacked)
            {
                correction = 1;
                if (long.TryParse(split[1], out long result))
                {
                    Stack = result;
                }
            }

            // A "mosaic" token, matched exactly in lowercase, shifts the target and exposure one
            // more place, so the length is checked again. For example, "Light_mosaic_M42_20s"
            // gives Target "M42" and Pose 20000.
            if (split[correction + 1] == "mosaic")
            {
                correction++;
            }

            if (split.Length < 3 + correction)
            {
                await ParseUnknow();
                return;
            }

            Target = split[1 + correction];
            bool isInUS = false;
            bool isInMS = false;
            string poseText = split[2 + correction].ToLower();

            if (poseText.IndexOf("us") > 0)
            {
                isInUS = true;
                poseText = poseText.Replace("us", "");
            }
            else if (poseText.IndexOf("ms") > 0)
            {
                isInMS = true;
                poseText = poseText.Replace("ms", "");
            }
            else
            {
                poseText = poseText.Replace("s", "");
            }

            string filter = null;
            if (_filters != null)
            {
                filter = GetFilterFromFile(split);
            }

            if (!double.TryParse(poseText, CultureInfo.InvariantCulture, out double delay))
            {
                return;
            }

            if (isInUS)
            {
                Pose = (long)TimeSpan.FromMicroseconds(delay).TotalMilliseconds;
            }
            else if (isInMS)
            {
                Pose = (long)TimeSpan.FromMilliseconds(delay).TotalMilliseconds;
            }
            else
            {
                Pose = (long)TimeSpan.FromSeconds(delay).TotalMilliseconds;
            }

            Filter = filter;
            Gain = GetGainFromFile(split);
            ISO = GetIsoFromFile(split);
            Date = GetDateFromFile(split);
            Temperature = GetTemperatureFromFile(split);
        }

        /// <summary>
        /// Seestar video names are split on dashes. The first four parts are rejoined and parsed as
        /// yyyy-MM-dd-HHmmss, and the fifth is resolved through GetTarget. An unparsable date
        /// leaves Date unset but still records the target, the Video type and the length. Fewer
        /// than five parts fall back to ParseUnknow.
        /// </summary>
        private async Task ParseSeestarVideo()
        {
            string[] split = NameWithoutExtension.Split('-');

            if (split.Length >= 5)
            {
                if (DateTime.TryParseExact(split[0] + "-" + split[1] + "-" + split[2] + "-" + split[3], "yyyy-MM-dd-HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                {
                    Date = result;
                }

                Target = split[4].GetTarget().Name;
                SourceType = SourceTypes.Video;
                Pose = await Extensions.GetVideoLengthMilliseconds(Filename);
            }
            else
            {
                await ParseUnknow();
            }
        }

        /// <summary>
        /// Fallback that looks for keywords anywhere in the lowercased full path, in the order
        /// light, dark, bias, flat. Folder names count too, so "D:\Darks\x.fit" becomes Dark.
        /// Otherwise an .mp4 or .avi file becomes Video with its length as Pose, and anything else
        /// stays Unknow, which makes IsValid false.
        /// </summary>
        private async Task ParseUnknow()
        {
            SourceType = SourceTypes.Unknow;

            if (_filename.ToLower().IndexOf("light") > 0)
            {
                SourceType = SourceTypes.Light;
            }
            else if (_filename.ToLower().IndexOf("dark") > 0)
            {
                SourceType = SourceTypes.Dark;
            }
            else if (_filename.ToLower().IndexOf("bias") > 0)
            {
                SourceType = SourceTypes.Bias;
            }
            else if (_filename.ToLower().IndexOf("flat") > 0)
            {
                SourceType = SourceTypes.Flat;
            }
            else if (Path.GetExtension(_filename.ToLower()) == ".mp4" || Path.GetExtension(_filename.ToLower()) == ".avi")
            {
                Pose = await Extensions.GetVideoLengthMilliseconds(_filename);
                SourceType = SourceTypes.Video;
            }

            // Clears the per-frame metadata a parser may have set, but keeps Target, Pose, Stack
            // and IsStacked.
            Date = null;
            Binning = null;
            Filter = null;
            Gain = null;
            ISO = null;
            Temperature = null;
        }

        #endregion
    }
}
