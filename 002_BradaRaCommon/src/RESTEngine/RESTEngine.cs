/*
 * Logs REST helper requests to files for debugging, and wraps local files or streams as upload
 * parts. RESTDebug holds an on/off switch and a root folder. When it is active, GetDebugStream
 * creates a WorkDir/year/month/day folder and returns a RESTDebugItem bound to a new timestamped
 * log file, whose header records the helper's user agent, security type and timeouts.
 * RESTDebugItem then appends text to that single file on each call. RESTFile wraps a path or a
 * stream in StreamContent and tags it as a file part.
 */
using System;
using System.Net.Http;

namespace BradaRa.Common.RESTEngine
{
    public sealed class RESTDebug
    {
        public bool Active
        {
            get; private set;
        }

        public string WorkDir
        {
            get; private set;
        }

        #region Constructors

        /// <summary>
        /// Starts inactive with a null WorkDir, so a later Start call must supply a directory or it
        /// throws.
        /// </summary>
        public RESTDebug()
        {
            this.Active = false;
        }

        /// <summary>
        /// Debugging is active at once; a blank workDir is still accepted here, but GetDebugStream
        /// then returns null.
        /// </summary>
        public RESTDebug(string workDir)
        {
            this.Active = true;
            this.WorkDir = workDir;
        }

        #endregion

        #region Public method

        /// <summary>
        /// Returns null when debugging is off or WorkDir is blank, so callers must check for null
        /// before writing. Otherwise source is read for the header and must not be null.
        /// </summary>
        public RESTDebugItem GetDebugStream(RESTHelper source)
        {
            if (!this.Active || string.IsNullOrWhiteSpace(this.WorkDir))
            {
                return null;
            }

            if(!System.IO.Directory.Exists(this.WorkDir))
            {
                System.IO.Directory.CreateDirectory(this.WorkDir);
            }
            // Year, month and day come from int.ToString, so they are not zero-padded: month 3
            // gives a folder named "3", not "03".
            string day = System.IO.Path.Combine(this.WorkDir, DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString());
            if(!System.IO.Directory.Exists(day))
            {
                System.IO.Directory.CreateDirectory(day);
            }

            // The name is precise to the millisecond. Two calls in the same millisecond get the
            // same path, and both streams then append to one file.
            RESTDebugItem value = new RESTDebugItem(System.IO.Path.Combine(day, "RESTHelper_" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".log"));
            value.WriteHeader(source.UserAgentName, source.UserAgentVersion, source.Security, source.TimeoutRest.TotalSeconds, source.TimeoutDownload.TotalSeconds);

            return value;
        }
        /// <summary>
        /// A blank argument keeps the existing WorkDir. It throws only when neither the argument
        /// nor the stored value is usable.
        /// </summary>
        public void Start(string workDir = null)
        {
            if(string.IsNullOrWhiteSpace(workDir) && string.IsNullOrWhiteSpace(this.WorkDir))
            {
                throw new ArgumentNullException("workDir", "The working directory for debug must be define.");
            }

            if(!string.IsNullOrWhiteSpace(workDir))
            {
                this.WorkDir = workDir;
            }

            this.Active = true;
        }

        /// <summary>
        /// Only the flag is cleared. WorkDir is kept, so Start() with no argument resumes logging
        /// into the same folder.
        /// </summary>
        public void Stop()
        {
            this.Active = false;
        }

        #endregion
    }

    public sealed class RESTDebugItem
    {
        private string _filename;

        #region Constructors

        public RESTDebugItem(string filename)
        {
            this._filename = filename;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Each call opens the file, appends the text and closes it again; the file is created on
        /// first write. Lines end with CRLF.
        /// </summary>
        public void Write(string message)
        {
            System.IO.File.AppendAllText(this._filename, message + "\r\n");
        }

        public void WriteHeader(string userAgent, string userVersion, RESTSecurity security,
            double timeoutRest, double timeoutDownload)
        {
            System.IO.File.AppendAllText(this._filename, "- RESTHelper -\r\n\r\n");
            System.IO.File.AppendAllText(this._filename, "Timestamp : " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\r\n");
            System.IO.File.AppendAllText(this._filename, "UserAgent : " + userAgent + "\r\n");
            System.IO.File.AppendAllText(this._filename, "UserVersion : " + userVersion + "\r\n");
            System.IO.File.AppendAllText(this._filename, "Security : " + security.Type.ToString() + "\r\n");
            // The double is formatted with the current culture, so the decimal separator in the
            // log depends on the machine settings.
            System.IO.File.AppendAllText(this._filename, "Timeout Rest : " + timeoutRest.ToString() + " seconds\r\n");
            System.IO.File.AppendAllText(this._filename, "Timeout Download : " + timeoutDownload.ToString() + " seconds\r\n\r\n");
            System.IO.File.AppendAllText(this._filename, "----------------------------------------------------------------------------------\r\n\r\n");
        }

        public void WriteSeparator()
        {
            System.IO.File.AppendAllText(this._filename, "\r\n----------------------------------------------------------------------------------\r\n\r\n");
        }

        #endregion
    }

    public sealed class RESTFile : RESTParameter
    {
        public StreamContent Content
        {
            get; private set;
        }

        public string Filename
        {
            get; set;
        }

        #region Construcros

        /// <summary>
        /// The file is opened for reading at once and that stream becomes the part content, so the
        /// caller never holds the stream directly. Filename keeps the path exactly as given.
        /// </summary>
        public RESTFile(string filename, string paramName) : this(System.IO.File.OpenRead(filename), filename, paramName)
        {}

        public RESTFile(System.IO.Stream stream, string filename, string paramName) : base(paramName)
        {
            this.Type = RESTPartTypes.File;
            this.Content = new StreamContent(stream);
            // The null check runs only after the base constructor and the StreamContent have been
            // built.
            this.Filename = filename ?? throw new ArgumentNullException("filename");
        }
        
        #endregion
    }
}
