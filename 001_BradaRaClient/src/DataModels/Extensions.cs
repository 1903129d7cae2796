/*
 * Helper extensions for the data models: resolving a selection mode, listing capture files and
 * result images in a folder, mapping an extension to a MediaType, deriving a target name from a
 * capture file name, reading a video's duration and formatting folder dates. The methods hold no
 * state and can be called in any order. GetItem finds or appends a typed node in an
 * ObservableCollection.
 */
using BradaRa.Client.DataModels.WorkExport;
using BradaRa.Client.Models.DataStructures;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using System.Collections.ObjectModel;
using System.IO;

namespace BradaRa.Client.DataModels
{
    public static class Extensions
    {
        /// <summary>
        /// None gives false, All gives true and any other mode inverts current, so Invert on a
        /// selected item gives false.
        /// </summary>
        public static bool ComputeMode(this SelectionModes mode, bool current)
        {
            if (mode == SelectionModes.None) return false;
            else if (mode == SelectionModes.All) return true;
            else return !current;
        }

        public static List<string> GetAstroFiles(this string path)
        {
            List<string> files = new();

            if (!Directory.Exists(path)) return files;

            var fitFiles = Directory.GetFiles(path, "*.fit");
            var fitsFiles = Directory.GetFiles(path, "*.fits");
            var mp4Files = Directory.GetFiles(path, "*.mp4");
            var aviFiles = Directory.GetFiles(path, "*.avi");
            var xisfFiles = Directory.GetFiles(path, "*.xisf");

            // Distinct keeps first occurrences, so the list stays grouped in the order of these
            // AddRange calls.
            files.AddRange(fitFiles);
            files.AddRange(fitsFiles);
            files.AddRange(mp4Files);
            files.AddRange(aviFiles);
            files.AddRange(xisfFiles);

            // Sous Windows, *.fit prend aussi les .fits
            return files.Distinct().ToList();
        }

        /// <summary>
        /// Elément de la liste qui répond au critère, ajouté s'il manque (arbres de l'import et de l'export de travail)
        /// </summary>
        public static T GetItem<T, TItem>(this ObservableCollection<TItem> items, Func<T, bool> match, Func<T> create) where T : TItem
        {
            // Only elements of type T are tested. create runs only on a miss, and the new item is
            // appended without being checked against match.
            T item = items.OfType<T>().FirstOrDefault(match);
            if (item == null)
            {
                item = create();
                items.Add(item);
            }
            return item;
        }

        public static MediaType GetMediaType(this string path)
        {
            // Lower-casing makes the test case-insensitive, so "M81.FIT" maps to FIT. An unlisted
            // or missing extension falls through to Unknow.
            var ext = Path.GetExtension(path).ToLower();

            if (ext == ".fit" || ext == ".fits") return MediaType.FIT;
            else if (ext == ".xisf") return MediaType.Pixinsight;
            else if (ext == ".jpg" || ext == ".jpeg" || ext == ".bmp"
                || ext == ".png" || ext == ".tiff" || ext == ".tif" || ext == ".gif")
                return MediaType.Image;
            else if (ext == ".mp4" || ext == ".avi") return MediaType.Video;

            return MediaType.Unknow;
        }

        public static List<string> GetResultFiles(this string path)
        {
            List<string> files = new();

            if (!Directory.Exists(path)) return files;

            var jpgFiles = Directory.GetFiles(path, "*.jpg");
            var jpegFiles = Directory.GetFiles(path, "*.jpeg");
            var bmpFiles = Directory.GetFiles(path, "*.bmp");
            var pngFiles = Directory.GetFiles(path, "*.png");
            var tifFiles = Directory.GetFiles(path, "*.tif");
            var tiffFiles = Directory.GetFiles(path, "*.tiff");
            var gifFiles = Directory.GetFiles(path, "*.gif");

            files.AddRange(jpgFiles);
            files.AddRange(bmpFiles);
            files.AddRange(jpegFiles);
            files.AddRange(pngFiles);
            files.AddRange(tifFiles);
            files.AddRange(tiffFiles);
            files.AddRange(gifFiles);

            // Sous Windows, *.tif prend aussi les .tiff
            return files.Distinct().ToList();
        }

        /// <summary>
        /// Nom possibles
        /// M81_2019-03-22.xisf
        /// M81_2019-03-22_001(S)_002.fit
        /// M82_sub.2023-09-06_22-30-48.fits
        /// M82_Green 400s.fit
        /// M82_Green-sub.2023-09-06 22-37-34(0006).fits
        /// </summary>
        public static TargetResult GetTarget(this string path)
        {
            TargetResult result = new()
            {
                Name = path
            };

            // Keeps the text after the last backslash; the extension stays until a later
            // truncation cuts it off.
            result.Name = result.Name[(result.Name.LastIndexOf('\\') + 1)..];

            // Either "-sub" or "_sub" cuts the name and flags a sub-frame:
            // "M82_Green-sub(0006).fits" becomes "M82_Green" with IsSub set.
            int subIndex = result.Name.IndexOf("-sub");
            if (subIndex != -1)
            {
                result.Name = result.Name[..subIndex];
                result.IsSub = true;
            }
            subIndex = result.Name.IndexOf("_sub");
            if (subIndex != -1)
            {
                result.Name = result.Name[..subIndex];
                result.IsSub = true;
            }

            // Mosaic markers are cut off without setting IsMosaic; that flag comes only from the
            // coordinates parsed below.
            int mosaicIndex = result.Name.IndexOf("-mosaic");
            if (mosaicIndex != -1)
                result.Name = result.Name[..mosaicIndex];

            mosaicIndex = result.Name.IndexOf("_mosaic");
            if (mosaicIndex != -1)
                result.Name = result.Name[..mosaicIndex];

            // The part after the first underscore is read as "X-Y" coordinates: "M31_1-2_L.fit"
            // gives MosaicX 1, MosaicY 2, IsMosaic and Name "M31", while "Green" splits into one
            // piece and is ignored. An underscore at position 0 is not treated as a separator.
            int UnderscoreIndex = result.Name.IndexOf('_');
            if (UnderscoreIndex > 0)
            {
                var mosaicDatas = result.Name.Split('_')[1].Split("-");
                if (mosaicDatas.Length == 2)
                {
                    if (long.TryParse(mosaicDatas[0], out long mosaicX))
                        result.MosaicX = mosaicX;
                    if (long.TryParse(mosaicDatas[1], out long mosaicY))
                        result.MosaicY = mosaicY;

                    if (result.MosaicX > 0 || result.MosaicY > 0)
                        result.IsMosaic = true;
                }

                result.Name = result.Name[..UnderscoreIndex];
            }

            int leftParentheseIndex = result.Name.IndexOf('(');
            if (leftParentheseIndex != -1)
                result.Name = result.Name[..leftParentheseIndex];

            // Three or more space-separated words keep only the first two, joined: "NGC 7000 Ha"
            // becomes "NGC7000". A two-word name keeps its space.
            var datas = result.Name.Split(' ');
            if (datas.Length > 2)
                result.Name = datas[0] + datas[1];

            // Only names starting with "Lunar" are renamed, though Replace then swaps every
            // occurrence in the name.
            if (result.Name.IndexOf("Lunar") == 0) result.Name = result.Name.Replace("Lunar", "Moon");
            return result;
        }

        /// <summary>
        /// Durée d'une vidéo (.mp4, .avi) lue dans son en-tête
        /// </summary>
        public static Task<long> GetVideoLengthMilliseconds(string file)
        {
            // Reads the header on a thread-pool thread and disposes the TagLib file before
            // returning. Read errors surface when the task is awaited.
            return Task.Run(() =>
            {
                using var video = TagLib.File.Create(file);
                return (long)video.Properties.Duration.TotalMilliseconds;
            });
        }

        public static string ToDirDate(this DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }
    }
}
