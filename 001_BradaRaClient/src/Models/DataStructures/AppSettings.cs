/*
 * Holds the application settings as a data contract and reads or writes them as JSON through
 * DataContractFile, like the other data files. When the file does not exist, Load returns a new
 * instance with its initial values. When the file exists, OnDeserializing first sets the page
 * sizes and the cloud prediction, and the stored members are then read over them.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaRa.Client.Models.DataStructures
{
    /// <summary>
    /// Outil de travail lancé après un export
    /// </summary>
    public enum WorkAppList
    {
        /// <summary>
        /// Aucun is the value 0, so a WorkTool that is missing from the file or never set reads as
        /// Aucun.
        /// </summary>
        Aucun,
        Pixinsight,
        Siril,
    }

    /// <summary>
    /// Paramètres de l'application (Datas/AppSettings.dat)
    /// </summary>
    [DataContract]
    public sealed class AppSettings
    {
        #region Properties

        [DataMember] public bool AutoSave { get; set; }
        [DataMember] public bool ImportASIAir { get; set; }
        [DataMember] public bool ImportFilterAlreadyDone { get; set; }
        [DataMember] public bool ImportSeestarIgnoreResult { get; set; }
        [DataMember] public bool ImportSeestarIgnoreStacked { get; set; }
        [DataMember] public bool MediaCaldwell { get; set; }
        [DataMember] public bool MediaIC { get; set; }
        [DataMember] public bool MediaNGC { get; set; }
        [DataMember] public bool MediaSH2 { get; set; }
        /// <summary>
        /// The page sizes default to 20, and WeatherCloudPrediction below defaults to 30.
        /// OnDeserializing repeats these values, so a new default has to be changed in both places.
        /// </summary>
        [DataMember] public long PageCollection { get; set; } = 20;
        [DataMember] public long PageGallery { get; set; } = 20;
        [DataMember] public long PageNight { get; set; } = 20;
        [DataMember] public string PathAstro { get; set; }
        [DataMember] public string PathResult { get; set; }
        [DataMember] public string PathSave { get; set; }
        [DataMember] public double? PositionLatitude { get; set; }
        [DataMember] public double? PositionLongitude { get; set; }
        [DataMember] public bool ShowCollectionPersonal { get; set; }
        [DataMember] public bool ShowResults { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public int WeatherCloudPrediction { get; set; } = 30;
        [DataMember] public bool WeatherNightOnHome { get; set; }
        [DataMember] public bool WeatherOnHome { get; set; }
        [DataMember] public bool WorkClear { get; set; }
        [DataMember] public bool WorkCloseApp { get; set; }
        [DataMember] public string WorkPath { get; set; }
        [DataMember] public string WorkPixinsightExe { get; set; }
        [DataMember] public bool WorkShowIgnore { get; set; }
        [DataMember] public string WorkSirilExe { get; set; }
        [DataMember] public bool WorkStart { get; set; }
        [DataMember] public WorkAppList WorkTool { get; set; }

        #endregion

        #region Methods

        public static AppSettings Load(string filename) => DataContractFile.Load<AppSettings>(filename);

        public void Save(string filename) => DataContractFile.Save(this, filename);

        // La lecture d'un DataContract n'exécute pas les initialiseurs : valeurs par défaut d'un membre absent du fichier
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // The serializer reads the file after this callback, so any value present in the file
            // replaces these. Other members missing from the file stay at false, null or 0.
            PageCollection = 20;
            PageGallery = 20;
            PageNight = 20;
            WeatherCloudPrediction = 30;
        }

        #endregion
    }

    /// <summary>
    /// Lecture et écriture des fichiers de données de l'application (JSON des DataContract)
    /// </summary>
    public static class DataContractFile
    {
        public static T Load<T>(string filename) where T : new()
        {
            // A missing file is not an error: the new T comes from its constructor, so the
            // property initializers apply.
            if (!File.Exists(filename))
                return new T();

            using (FileStream stream = File.OpenRead(filename))
            {
                // Malformed content makes ReadObject throw; nothing is caught here, so the
                // exception reaches the caller.
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        public static void Save<T>(T data, string filename)
        {
            // Any missing folder of the path is created first. File.Create then replaces an
            // existing file instead of appending to it.
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            using (FileStream stream = File.Create(filename))
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, data);
            }
        }
    }
}
