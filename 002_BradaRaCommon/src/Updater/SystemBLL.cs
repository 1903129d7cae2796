using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using BradaRa.Common.RESTEngine;

namespace BradaRa.Common.Updater
{
    /// <summary>
    /// Services of the update server : update definition, referential database, medias and auto updater
    /// </summary>
    public static class SystemBLL
    {
        /// <summary>
        /// REST helper of the update server (its progress is shown by the update popup)
        /// </summary>
        public static RESTHelper Service { get; } = new RESTHelper("BradaRa",typeof(SystemBLL).Assembly.GetName().Version.ToString());

        #region Public methods

        /// <summary>
        /// Indicates whether the version <paramref name="version"/> is after the version <paramref name="current"/> (dotted numbers)
        /// </summary>
        public static bool CompareVersion(string version,string current)
        {
            string[] left=(version??"").Split('.');
            string[] right=(current??"").Split('.');
            for(int i=0;i<Math.Max(left.Length,right.Length);i++)
            {
                int.TryParse(i<left.Length ? left[i] : "0",out int l);
                int.TryParse(i<right.Length ? right[i] : "0",out int r);
                if(l!=r)
                    return l>r;
            }
            return false;
        }

        /// <summary>
        /// Download of the zip of medias and extraction into the directory
        /// </summary>
        public static Task<RESTResult> DownloadAndExtractImages(string url,string directory)
        {
            return DownloadAndExtract(url,directory);
        }

        /// <summary>
        /// Download of the zip of the auto updater and extraction into the directory (an empty address : the server offers none)
        /// </summary>
        public static async Task<RESTResult> DownloadAndExtractUpdater(string url,string directory)
        {
            if(string.IsNullOrEmpty(url))
                return new RESTResult();

            return await DownloadAndExtract(url,directory);
        }

        /// <summary>
        /// Download of the referential database
        /// </summary>
        public static Task<RESTResult> DownloadDatabase(string url,string filename)
        {
            return Service.DownloadAsync(url,filename);
        }

        /// <summary>
        /// Definition of the updates offered by the server
        /// </summary>
        public static Task<RESTResult<UpdaterDefinitionDTO>> GetUpdateInfos()
        {
            return Service.GetAsync<UpdaterDefinitionDTO>(RESTHelper.ServerAddress+"update/definition");
        }

        #endregion

        #region Private methods

        private static async Task<RESTResult> DownloadAndExtract(string url,string directory)
        {
            string zip=Path.GetTempFileName();
            try
            {
                RESTResult result=await Service.DownloadAsync(url,zip);
                if(!result.IsError)
                    ZipFile.ExtractToDirectory(zip,directory,true);
                return result;
            }
            catch(Exception ex)
            {
                return new RESTResult(ex);
            }
            finally
            {
                File.Delete(zip);
            }
        }

        #endregion
    }
}
